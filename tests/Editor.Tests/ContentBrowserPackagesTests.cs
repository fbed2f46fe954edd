/*
 * Tests how ProjectLocalSettings round-trips through its XML file, and the path rewrite
 * PopcornProject does when a resource moves between projects. The first test writes a settings
 * file by hand, loads it, changes it and loads it again to see which values survived. Each test
 * removes its temporary folder or file in finally.
 */
using System.IO;
using System.Xml;
using HHTools.Resources;
using Xunit;

namespace Editor.Tests
{
    public class ContentBrowserPackagesTests
    {
        [Fact]
        public void Local_settings_load_and_save_back_in_the_format_the_launcher_reads()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                string path = Path.Combine(dir, "Fx.xml");
                // ProjectFolder is expected to be the folder of ProjectPath, so
                // C:/Work/Fx/Fx.pkproj gives C:/Work/Fx, and MaxRecentFiles of 2 caps the recent
                // list.
                System.IO.File.WriteAllText(path,
                    "<?xml version=\"1.0\"?><ProjectLocalSettings><ProjectName>Fx</ProjectName>" +
                    "<ProjectPath>C:/Work/Fx/Fx.pkproj</ProjectPath><MaxRecentFiles>2</MaxRecentFiles>" +
                    "<RecentFiles><string>a.pkfx</string><string>b.pkfx</string></RecentFiles>" +
                    "<IsFiltered>true</IsFiltered><FilterText>fire</FilterText></ProjectLocalSettings>");

                ProjectLocalSettings settings = ProjectLocalSettings.LoadFromXml(path);
                Assert.Equal("C:/Work/Fx", settings.ProjectFolder);
                Assert.True(settings.IsFiltered);
                settings.BakeAll = true;
                // Recent list trace: it starts as a, b; adding b again puts it first, giving b, a;
                // adding c puts c first and the limit of 2 drops a, giving c, b. The second load
                // also shows that BakeAll, set just before, was saved along with the list.
                settings.AddRecentFile("b.pkfx");   // saves
                settings.AddRecentFile("c.pkfx");

                ProjectLocalSettings again = ProjectLocalSettings.LoadFromXml(path);
                Assert.Equal(new[] { "c.pkfx", "b.pkfx" }, again.RecentFiles);
                Assert.True(again.BakeAll);
                Assert.Equal("fire", again.FilterText);

                var xml = new XmlDocument();
                xml.Load(path);
                // ProjectPath must come back unchanged under its own element in the saved file.
                Assert.Equal("C:/Work/Fx/Fx.pkproj", xml.SelectSingleNode("/ProjectLocalSettings/ProjectPath").FirstChild.Value);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Unreadable_local_settings_give_null()
        {
            string path = Path.GetTempFileName();
            try
            {
                // Both cut-off XML and a file that does not exist must give null rather than
                // throw.
                System.IO.File.WriteAllText(path, "<ProjectLocalSettings><ProjectName>");
                Assert.Null(ProjectLocalSettings.LoadFromXml(path));
                Assert.Null(ProjectLocalSettings.LoadFromXml(path + ".missing"));
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void Package_paths_move_to_the_destination_projects_folders()
        {
            // A path under the source cache folder Editor/Cache/ is rewritten under the
            // destination's cache folder, which the expected value shows as Cache/. A path outside
            // that folder is kept as it is.
            var src = new PopcornProject { CacheFolderPath = "Editor/Cache/" };
            var dst = new PopcornProject();
            Assert.Equal("Cache/Meshes/rock.pkmm", dst.RelocateResourcePath(src, "Editor/Cache/Meshes/rock.pkmm"));
            Assert.Equal("Particles/fire.pkfx", dst.RelocateResourcePath(src, "Particles/fire.pkfx"));
        }
    }
}
