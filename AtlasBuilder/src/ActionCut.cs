/*
 * Undoable command that splits one rectangle into a grid of equal cells. The first ExecuteCore
 * builds and registers the cells through CutRectangle and then removes the source rectangle. A
 * later ExecuteCore (redo) reuses the stored cells instead of cutting again. UnExecuteCore removes
 * those cells and puts the source rectangle back, so the same objects move between the image and
 * this command.
 */
using System.Xml;
using System.Collections.Generic;
using System;
using HHActions;

namespace AtlasBuilder {
    class ActionCut : AbstractAction {
        // Fields
        EditableRect StartRect;
        List<EditableRect> SonRect;
        int RowNumber;
        int ColNumber;

        // Constructor
        public ActionCut(EditableRect startRect, int colNbr, int rowNbr) {
            StartRect  = startRect;
            SonRect   = new List<EditableRect>();
            // Negative counts become positive. A zero count gives the grid loops no iterations, so
            // no cell is created.
            ColNumber = Math.Abs(colNbr);
            RowNumber = Math.Abs(rowNbr);
        }

        // Core Methods
        protected override void ExecuteCore() {
            // A non-empty list means the cut has already run once, so redo restores the existing
            // cell objects rather than building new ones.
            if (SonRect.Count != 0) {
                ProjectInfos.Instance.RemoveRectangle(StartRect.FatherImage, StartRect);
                ProjectInfos.Instance.AddRectangleRange(StartRect.FatherImage, SonRect);
                return;
            }
            CutRectangle(StartRect.TopLeft, StartRect.Size);
            ProjectInfos.Instance.RemoveRectangle(StartRect.FatherImage, StartRect);
        }
        protected override void UnExecuteCore() {
            ProjectInfos.Instance.RemoveRectangleRange(StartRect.FatherImage, SonRect);
            ProjectInfos.Instance.AddRectangle(StartRect.FatherImage, StartRect);
        }

        // Methods
        void CutRectangle(Vector2f position, Vector2f size) {
            // Cell size example: a 100x60 rectangle with 4 columns and 3 rows gives 25x20 cells.
            // The cell at row 1, column 2 spans position plus (50,20) to position plus (75,40).
            // Cells are added row by row.
            float scaleX = size.X / ColNumber;
            float scaleY = size.Y / RowNumber;

            for (int row = 0; row < RowNumber; ++row) {
                for (int col = 0; col < ColNumber; ++col) {
                    Vector2f tmpTopLeft     = new Vector2f(position.X + (col * scaleX),
                                                           position.Y + (row * scaleY));
                    Vector2f tmpBottomRight = new Vector2f(position.X + ((col + 1) * scaleX),
                                                           position.Y + ((row + 1) * scaleY));
                    EditableRect tmp        = new EditableRect(StartRect.FatherImage, tmpTopLeft, tmpBottomRight);

                    SonRect.Add(tmp);
                    ProjectInfos.Instance.AddRectangle(StartRect.FatherImage, tmp);
                }
            }
        }

        // Serialization
        public override void ProtectedSerialize() {

        }
        public static void GetActionFromXmlNodeSpecialized(XmlNode node, string filePath) {

        }
    }
}
