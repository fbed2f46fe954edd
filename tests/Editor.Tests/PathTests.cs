/*
 * Tests the path helpers in UTPath and FileUtils: normalizing a path, making one path relative to
 * another, and picking the next free numbered name in a folder.
 */
using System.IO;
using HHTools.Utils;
using Xunit;

namespace Editor.Tests
{
    public class PathTests
    {
        [Fact]
        public void NormalizePath_folds_separators_dots_and_parent_parts()
        {
            // Trace: backslashes become slashes, the doubled separator folds into one, a followed
            // by .. cancels out, . drops and the trailing separator goes. Passing true ends the
            // result with one slash, and a leading .. with nothing before it to cancel stays.
            Assert.Equal("C:/fx/b", UTPath.NormalizePath("C:\\fx\\\\a\\..\\.\\b\\"));
            Assert.Equal("C:/fx/b/", UTPath.NormalizePath("C:\\fx\\b", true));
            Assert.Equal("../x", UTPath.NormalizePath("../x"));
        }

        [Fact]
        public void Relative_paths_between_folders()
        {
            // Letter case is ignored when matching the root (Proj against proj). A path on another
            // drive is not under the root and comes back as given, and MakeRelativePath climbs out
            // of Proj with .. to reach Shared.
            Assert.Equal("Particles/fx.pkfx", UTPath.Relativize("C:/Proj/", "C:\\proj\\Particles\\fx.pkfx"));
            Assert.Equal("D:/other/fx.pkfx", UTPath.Relativize("C:/Proj", "D:/other/fx.pkfx"));
            Assert.Equal("../Shared/Res", UTPath.MakeRelativePath("C:/Work/Proj", "C:/Work/Shared/Res"));
        }

        [Fact]
        public void Next_free_name_counts_past_existing_files_and_folders()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                System.IO.File.WriteAllText(Path.Combine(dir, "fx.pkfx"), "");
                System.IO.File.WriteAllText(Path.Combine(dir, "fx_0.pkfx"), "");
                Directory.CreateDirectory(Path.Combine(dir, "Folder_0"));

                // fx and fx_0 exist, so the counter moves on to 1; for the folder, its own _0
                // suffix is replaced, so Folder_0 gives Folder_1; Template_ has no existing files
                // and gets 0 right after its underscore. The results carry no extension.
                Assert.Equal("fx_1", FileUtils.FindNextValidFileNameIncrement(Path.Combine(dir, "fx.pkfx"), false));
                Assert.Equal("Folder_1", FileUtils.FindNextValidFileNameIncrement(Path.Combine(dir, "Folder_0"), true));
                Assert.Equal("Template_0", FileUtils.FindNextValidFileNameIncrement(Path.Combine(dir, "Template_.pkfx"), false));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
