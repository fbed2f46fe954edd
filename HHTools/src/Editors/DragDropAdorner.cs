/*
 * Draws drop-position feedback over an adorned element during drag and drop. One constructor makes
 * an outline around the whole element for dropping into it. The other makes a horizontal insertion
 * bar with a dot at the element's top or bottom edge for dropping before or after it. Both ignore
 * hit testing and focus, so the drag events still reach the elements underneath.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace HHTools.Editors
{
    public class DragDropAdorner : Adorner
    {
        /// <summary>
        /// The dot's fill. Its default is the same brush colour as Color.
        /// </summary>
        public static readonly DependencyProperty ArrowColorProperty = 
            DependencyProperty.Register("ArrowColor", 
                typeof(Brush), typeof(DragDropAdorner), 
                new PropertyMetadata((Brush)new BrushConverter()
                    .ConvertFromString("#FF006fe1")));

        public Brush ArrowColor
        {
            get { return (Brush)GetValue(ArrowColorProperty); }
            set { SetValue(ArrowColorProperty, value); }
        }

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color",
                typeof(Brush), typeof(DragDropAdorner), 
                new PropertyMetadata((Brush)new BrushConverter()
                    .ConvertFromString("#FF006fe1")));

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Defaults to a zero-width transparent pen, so the insertion bar is drawn with no visible
        /// outline unless a caller sets one.
        /// </summary>
        public static readonly DependencyProperty BorderProperty =
            DependencyProperty.Register("Border", 
                typeof(Pen), typeof(DragDropAdorner), 
                new UIPropertyMetadata(new Pen(Brushes.Transparent, 0)));

        public Pen Border
        {
            get { return (Pen)GetValue(BorderProperty); }
            set { SetValue(BorderProperty, value); }
        }

        private static readonly Point startPoint = new Point(0, 0);
        public bool IsBottom;
        public bool IsParentElement;

        /// <summary>
        /// Insertion-bar mode; isBottom picks the bottom edge instead of the top.
        /// </summary>
        public DragDropAdorner(UIElement element, bool isBottom) : base(element)
        {
            IsHitTestVisible = false;
            Focusable = false;
            IsParentElement = false;
            IsBottom = isBottom;
        }

        /// <summary>
        /// Outline mode. The pen takes the brush that Color holds at construction time, so
        /// assigning a new Color brush later leaves the outline's colour unchanged.
        /// </summary>
        public DragDropAdorner(UIElement element)
            : base(element)
        {            
            IsHitTestVisible = false;
            Focusable = false;
            IsParentElement = true;
            Border = new Pen(Color, 2);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (IsParentElement)
            {
                var insertPoint = startPoint;
             
                // The outline spans DesiredSize from the adorner's origin, with corner radii of 4.
                drawingContext.DrawRoundedRectangle(null, Border,
                        new Rect(insertPoint, new Size(DesiredSize.Width, DesiredSize.Height)),4,4);                
            }
            else
            {
                var insertPoint = startPoint;
            
                // Moves the bar to the last pixel row. For example, a height of 20 gives Y = 19.
                if (IsBottom)
                    insertPoint.Y += DesiredSize.Height - 1;

                var StartPoint = new Point(-2, insertPoint.Y);
                var arrowLines = new LineSegment[2];
                arrowLines[0] = new LineSegment(new Point(-8, insertPoint.Y - 4), true);
                arrowLines[1] = new LineSegment(new Point(-8, insertPoint.Y + 4), true);
                var pathFig = new PathFigure(StartPoint, arrowLines, true);
                
                var pathGeo = new PathGeometry(new[] { pathFig });

                // A bar 2 units tall across the full desired width, starting at the chosen edge.
                drawingContext.DrawRectangle(Color, Border,
                    new Rect(insertPoint, new Size(DesiredSize.Width, 2)));

                // Shifts the centre by one unit on each axis, so the radius-4 dot sits on the
                // bar's thickness near its left end.
                insertPoint.X += 1;
                insertPoint.Y += 1;
                drawingContext.DrawEllipse(ArrowColor, Border, insertPoint, 4, 4);
            }
            
            base.OnRender(drawingContext);
        }
    }
}
