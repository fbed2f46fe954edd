/*
 * Checks that no editor manager answers for Level resources until LevelEditorManager.Instance runs
 * Startup, after which the lookup returns that same instance.
 */
using HHTools.Editors;
using HHTools.Resources;
using Xunit;

namespace Editor.Tests
{
    public class EditorManagerTests
    {
        [Fact]
        public void A_started_manager_is_the_one_that_opens_its_resource_type()
        {
            Assert.Null(AbstractEditorManager.GetEditorManagerFromResourceType(EResourceType.Level));

            LevelEditorManager.Instance.Startup();

            Assert.Same(LevelEditorManager.Instance, AbstractEditorManager.GetEditorManagerFromResourceType(EResourceType.Level));
        }
    }
}
