/*
 * Tests the project revision stamp: GetPackageRevisionID reads a revision from the project folder,
 * and IsProjectOutOfDate compares it with HHTools.Editor.Revision. An empty folder, or a revision
 * that does not parse as a version, reads as 0.0.0.0. WriteRevision stores the current revision so
 * that the project stops counting as out of date.
 */
using System.IO;
using Xunit;

namespace Editor.Tests
{
    public class ProjectUpgradeTests
    {
        [Fact]
        public void A_project_without_a_revision_is_out_of_date_until_the_upgrade_writes_one()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Assert.Equal(new System.Version(0, 0, 0, 0), HHTools.Editor.GetPackageRevisionID(dir));
                Assert.True(HHTools.Editor.IsProjectOutOfDate(dir));

                Assert.True(HHTools.Editor.WriteRevision(dir, HHTools.Editor.Revision));
                Assert.Equal(HHTools.Editor.Revision, HHTools.Editor.GetPackageRevisionID(dir));
                Assert.False(HHTools.Editor.IsProjectOutOfDate(dir));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void An_unreadable_revision_counts_as_the_oldest()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // 1.5.x has a part that is not a number, so the read is expected to give the
                // oldest version instead of throwing.
                System.IO.File.WriteAllText(Path.Combine(dir, "LastRevision.txt"), "1.5.x");
                Assert.Equal(new System.Version(0, 0, 0, 0), HHTools.Editor.GetPackageRevisionID(dir));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
