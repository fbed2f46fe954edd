using System.Windows;
using System.Windows.Documents;

namespace HHTools
{
    /// <summary> Adorner for cursor. </summary>
    internal sealed class CursorAdorner : Adorner
    {
        #region Interface

        /// <summary> Offset cursor from mouse. </summary>
        public Point Offset { get { return _Offset; } set { _Offset = value; InvalidateArrange(); } }

        #endregion Interface

        //==============================================================================================================

        #region Implementation

        /// <summary> Displayed cursor. </summary>
        private UIElement _Cursor;
        /// <summary> Cursor offset. </summary>
        private Point _Offset;

        /// <summary> Construct the cursor adorner. </summary>
        public CursorAdorner(ElementCursorDecorator Owner, UIElement Cursor) : base(Owner)
        {
            // The cursor element becomes this adorner's only visual child, so it draws in the
            // adorner layer above the adorned element.
            _Cursor = Cursor;
            AddVisualChild(_Cursor);
        }

        /// <summary> Get cursor visual child. </summary>
        protected override System.Windows.Media.Visual GetVisualChild(int index) { return _Cursor; }
        /// <summary> One visual child. </summary>
        protected override int VisualChildrenCount { get { return 1; } }

        /// <summary> Arrange cursor. </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Places the cursor at Offset, relative to the adorned element, at its desired size;
            // the adorner keeps the full size it is given.
            _Cursor.Arrange(new Rect(Offset, _Cursor.DesiredSize));
            return finalSize;
        }

        #endregion Implementation
    }
}
