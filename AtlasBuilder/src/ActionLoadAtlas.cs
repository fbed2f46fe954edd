using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using HHActions;

namespace AtlasBuilder
{
    /// <summary>
    /// Replaces an image's rectangles with those read from its .pkat file.
    /// </summary>
    class ActionLoadAtlas : AbstractAction
    {
        ImageInfos Father;
        List<EditableRect> OldRects;
        List<EditableRect> NewRects;

        public ActionLoadAtlas(ImageInfos father, ObservableCollection<EditableRect> oldRects, List<EditableRect> newRects)
        {
            Father = father;
            OldRects = new List<EditableRect>(oldRects);
            NewRects = newRects;
        }

        protected override void ExecuteCore()
        {
            Replace(OldRects, NewRects);
        }

        protected override void UnExecuteCore()
        {
            Replace(NewRects, OldRects);
        }

        // An image still being loaded is not in the project yet: its own list alone changes, and
        // AddImage puts its rectangles in the global list afterwards.
        void Replace(List<EditableRect> from, List<EditableRect> to)
        {
            if (ProjectInfos.Instance.LoadedImages.Contains(Father))
            {
                ProjectInfos.Instance.RemoveRectangleRange(Father, from);
                ProjectInfos.Instance.AddRectangleRange(Father, to);
                return;
            }
            Father.SonsRectangles.Clear();
            foreach (EditableRect rect in to)
                Father.SonsRectangles.Add(rect);
        }

        public override void ProtectedSerialize()
        {
        }
    }
}
