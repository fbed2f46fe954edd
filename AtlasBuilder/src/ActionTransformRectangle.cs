/*
 * Undoable change of a rectangle's bounds, storing its top-left and bottom-right corners before
 * and after the change. Execute and undo each apply one pair of corners, refresh the thumbnail,
 * raise change notices, select the rectangle and refresh the visualizer panel so the views show
 * the new bounds.
 */
using System;
using System.Xml;
using HHActions;

namespace AtlasBuilder {
    class ActionTransformRectangle : AbstractAction {
        // Fields
        EditableRect TransformedRect;
        Vector2f     TopLeftBefore;
        Vector2f     TopLeftAfter;
        Vector2f     BottomRightBefore;
        Vector2f     BottomRightAfter;

        // Constructor
        public ActionTransformRectangle(Vector2f top_left_before, Vector2f top_left_after, Vector2f bottom_right_before, Vector2f bottom_right_after, EditableRect rect) {
            TopLeftBefore     = top_left_before;
            TopLeftAfter      = top_left_after;
            BottomRightBefore = bottom_right_before;
            BottomRightAfter  = bottom_right_after;
            TransformedRect   = rect;
        }

        // Core Methods
        protected override void ExecuteCore() {
            // The TopLeft and BottomRight setters copy the X and Y components into the rectangle's
            // raw corners and then normalize them, so the stored vectors are not held by the
            // rectangle.
            TransformedRect.TopLeft = TopLeftAfter;
            TransformedRect.BottomRight = BottomRightAfter;
            TransformedRect.RefreshThumbnail();
            // AbsoluteTopLeft is raised here because no setter announces it. Size is raised again
            // after both corners are set, so bindings see the final value.
            TransformedRect.OnPropertyChanged("Size");
            TransformedRect.OnPropertyChanged("AbsoluteTopLeft");
            SelectRectangle(TransformedRect);
            SoftwareSettings.Instance.VisualizerPannel.RefreshControls();
        }
        protected override void UnExecuteCore() {
            TransformedRect.TopLeft = TopLeftBefore;
            TransformedRect.BottomRight = BottomRightBefore;
            TransformedRect.RefreshThumbnail();
            TransformedRect.OnPropertyChanged("Size");
            TransformedRect.OnPropertyChanged("AbsoluteTopLeft");
            SelectRectangle(TransformedRect);
            SoftwareSettings.Instance.VisualizerPannel.RefreshControls();
        }

        void SelectRectangle(EditableRect rect) {
            // The rectangle's father image must be in LoadedImages. Otherwise IndexOf returns -1
            // and the list lookup throws.
            int indexImage     = ProjectInfos.Instance.LoadedImages.IndexOf(rect.FatherImage);
            int indexRectangle = ProjectInfos.Instance.LoadedImages[indexImage].SonsRectangles.IndexOf(rect);
            ProjectInfos.Instance.SelectedImageId     = indexImage;
            // SelectedRectangleId is the index within that image's SonsRectangles, not an index
            // across all images.
            ProjectInfos.Instance.SelectedRectangleId = indexRectangle;
        }

        // Serialization
        public override void ProtectedSerialize() {

        }
        public static void GetActionFromXmlNodeSpecialized(XmlNode node, string filePath) {

        }
    }
}
