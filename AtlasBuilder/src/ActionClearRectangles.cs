/*
 * Undoable command that removes every child rectangle of one image. The constructor copies the
 * image's rectangle list, ExecuteCore clears the image through ProjectInfos, and UnExecuteCore
 * adds the copied rectangles back to the same image.
 */
using HHActions;
using System.Collections.Generic;
using System.Xml;

namespace AtlasBuilder {
    class ActionClearRectangles : AbstractAction {
        // Fields
        ImageInfos              Father;
        List<EditableRect> Sons;

        // Constructor
        public ActionClearRectangles(ImageInfos father) {
            Father = father;
            // The copy is taken at construction, so it holds the rectangles present before any
            // later clearing of the image's own list.
            Sons   = new List<EditableRect>(Father.SonsRectangles);
        }

        // Core Methods
        protected override void ExecuteCore() {
            ProjectInfos.Instance.ClearRectangles(Father);
        }
        protected override void UnExecuteCore() {
            ProjectInfos.Instance.AddRectangleRange(Father, Sons);
        }

        // Serialization
        public override void ProtectedSerialize() {

        }
        public static void GetActionFromXmlNodeSpecialized(XmlNode node, string filePath) {

        }
    }
}
