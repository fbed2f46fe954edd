/*
 * Undoable removal of one loaded image. The image is looked up by index when the command is built,
 * removed on execute and reinserted at that same index on undo, and the atlas is repacked after
 * each change.
 */
using System.Xml;
using HHActions;

namespace AtlasBuilder {
    class ActionRemoveImage : AbstractAction {
        // Fields
        int Index;
        ImageInfos RemovedImage;

        // Constructor
        public ActionRemoveImage(int index) {
            // Index must be valid in LoadedImages at construction time, because the image
            // reference is captured here and not at execute.
            Index = index;
            RemovedImage = ProjectInfos.Instance.LoadedImages[Index];
        }

        // Core Methods
        protected override void ExecuteCore() {
            ProjectInfos.Instance.SelectedImageId = -1;
            ProjectInfos.Instance.RemoveImage(RemovedImage);
            PackTextures.StandardAlgorithmPack();
        }
        protected override void UnExecuteCore() {
            ProjectInfos.Instance.InsertImage(Index, RemovedImage);
            PackTextures.StandardAlgorithmPack();
        }

        // Serialization
        public override void ProtectedSerialize() {

        }
        public static void GetActionFromXmlNodeSpecialized(XmlNode node, string filePath) {

        }
    }
}
