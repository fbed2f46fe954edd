/*
 * Exposes WPF's scroll-acceleration clip region on a Canvas as four bindable double properties.
 * All four share one change callback, which rebuilds a Rect from their current values and passes
 * it to SetVisualScrollableAreaClip. That method stores the Rect in the inherited
 * VisualScrollableAreaClip. The constructors set that clip directly without touching the four
 * properties, so the properties and the applied clip can disagree until one of the properties
 * changes.
 */
using System.Windows;
using System.Windows.Controls;


namespace HHTools.Utils
{
    public class ScrollAcceleratedCanvas : Canvas
    {
        /// <summary>
        /// Starts with no clip. The four properties read 0, but the callback runs only on a real
        /// change, so assigning 0 to any of them leaves the clip null.
        /// </summary>
        public ScrollAcceleratedCanvas()
        {
            SetVisualScrollableAreaClip(null);
        }

        /// <summary>
        /// The given rectangle is not copied into the four properties. So after new
        /// ScrollAcceleratedCanvas(new Rect(10, 10, 200, 100)), setting ScrollableAreaClipX to 5
        /// replaces the clip with (5, 0, 0, 0).
        /// </summary>
        public ScrollAcceleratedCanvas(Rect? scrollableAreaClip)
        {
            SetVisualScrollableAreaClip(scrollableAreaClip);
        }

        public void SetVisualScrollableAreaClip(Rect? scrollableAreaClip)
        {
            VisualScrollableAreaClip = scrollableAreaClip;
        }

        // Defines the X value of the scrollable area clip rectangle.
        public double ScrollableAreaClipX
        {
            get { return (double)GetValue(ScrollableAreaClipXProperty); }
            set { SetValue(ScrollableAreaClipXProperty, value); }
        }
        public static readonly DependencyProperty ScrollableAreaClipXProperty =
            DependencyProperty.Register("ScrollableAreaClipX", typeof(double), typeof(ScrollAcceleratedCanvas),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, ScrollableAreaClipChanged));

        // Defines the Y value of the scrollable area clip rectangle.
        public double ScrollableAreaClipY
        {
            get { return (double)GetValue(ScrollableAreaClipYProperty); }
            set { SetValue(ScrollableAreaClipYProperty, value); }
        }
        public static readonly DependencyProperty ScrollableAreaClipYProperty =
            DependencyProperty.Register("ScrollableAreaClipY", typeof(double), typeof(ScrollAcceleratedCanvas),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, ScrollableAreaClipChanged));

        // Defines the Width of the scrollable area clip rectangle.
        public double ScrollableAreaClipWidth
        {
            get { return (double)GetValue(ScrollableAreaClipWidthProperty); }
            set { SetValue(ScrollableAreaClipWidthProperty, value); }
        }
        public static readonly DependencyProperty ScrollableAreaClipWidthProperty =
            DependencyProperty.Register("ScrollableAreaClipWidth", typeof(double), typeof(ScrollAcceleratedCanvas),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, ScrollableAreaClipChanged));

        // Defines the Height of the scrollable area clip rectangle.
        public double ScrollableAreaClipHeight
        {
            get { return (double)GetValue(ScrollableAreaClipHeightProperty); }
            set { SetValue(ScrollableAreaClipHeightProperty, value); }
        }
        public static readonly DependencyProperty ScrollableAreaClipHeightProperty =
            DependencyProperty.Register("ScrollableAreaClipHeight", typeof(double), typeof(ScrollAcceleratedCanvas),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, ScrollableAreaClipChanged));


        private static void ScrollableAreaClipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (ScrollAcceleratedCanvas)d;
            // Reads all four values, so each change keeps the other three: with X 0, Y 0 and Width
            // 300, setting Height to 200 gives (0, 0, 300, 200). A negative width or height makes
            // the Rect constructor throw.
            var rect = new Rect(canvas.ScrollableAreaClipX, canvas.ScrollableAreaClipY, canvas.ScrollableAreaClipWidth, canvas.ScrollableAreaClipHeight);
            canvas.SetVisualScrollableAreaClip(rect);
        }
    }
}
