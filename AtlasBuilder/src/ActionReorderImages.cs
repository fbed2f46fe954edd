/*
 * Undoable move of one image inside LoadedImages from an old index to a new one, followed by a
 * repack of the atlas. Undo takes the image found at the new index and puts it back at the old
 * one.
 */
using HHActions;
using System.Xml;

namespace AtlasBuilder {
    class ActionReorderImages : AbstractAction {
        // Fields
        int                OldIndex;
        int                NewIndex;
        bool               ExecuteAction; // Pour eviter le double Execute actuel

        // Constructor
        public ActionReorderImages(int old_index, int new_index) {
            OldIndex      = old_index;
            NewIndex      = new_index;
            ExecuteAction = false;
        }

        // Core Methods
        protected override void ExecuteCore() {
            // The first ExecuteCore call only sets the flag and leaves the list untouched, so only
            // the second and later calls move the image. Undo still expects the image to sit at
            // NewIndex.
            if (ExecuteAction) {
                ImageInfos tmpImg = ProjectInfos.Instance.LoadedImages[OldIndex];
                // Removing first shifts the later items down, so NewIndex applies to the list
                // without the image. For example, moving index 1 to 3 in [A,B,C,D,E] gives
                // [A,C,D,B,E].
                ProjectInfos.Instance.LoadedImages.RemoveAt(OldIndex);
                ProjectInfos.Instance.LoadedImages.Insert(NewIndex, tmpImg);
                PackTextures.StandardAlgorithmPack();
            }
            else {
                ExecuteAction = true;
            }
        }
        protected override void UnExecuteCore() {
            ImageInfos tmpImg = ProjectInfos.Instance.LoadedImages[NewIndex];
            ProjectInfos.Instance.LoadedImages.RemoveAt(NewIndex);
            ProjectInfos.Instance.LoadedImages.Insert(OldIndex, tmpImg);
            PackTextures.StandardAlgorithmPack();
        }

        // Serialization
        public override void ProtectedSerialize() {

        }
        public static void GetActionFromXmlNodeSpecialized(XmlNode node, string filePath) {

        }
    }
}
