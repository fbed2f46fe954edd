/*
 * A WPF element that paints a gradient from transparent to black along its Orientation axis and
 * turns pointer presses and drags into Expose, a float clamped to 0..1. Positions are inverted, so
 * the top or left edge gives 1 and the far edge gives 0. The mouse is captured on press and
 * released on button up, so a drag keeps updating outside the element. Each change to Expose
 * recomputes ExposeOffset, the pixel position along the axis, and a black Color and ColorBrush
 * whose alpha follows Expose. Render and arrange also refresh ExposeOffset so it tracks size
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools
{
    public class ExposeChooser : FrameworkElement
    {
        /// <summary>
        /// Default Vertical. It selects the axis used for pointer mapping, for ExposeOffset and for
        /// the gradient direction.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ExposeChooser), new UIPropertyMetadata(Orientation.Vertical));

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                var pos = e.GetPosition(this);
                if (Orientation == System.Windows.Controls.Orientation.Vertical)
                {
                    // Example: with a height of 200 and pointer Y at 50, Expose = 1 - 0.25 = 0.75.
                    // While captured, Y = -10 gives 1.05, which coercion clamps to 1.
                    Expose = 1.0f - (float)(pos.Y / ActualHeight);
                }
                else
                {
                    Expose = 1.0f - (float)(pos.X / ActualWidth);
                }
            }
            base.OnMouseMove(e);
        }
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                var pos = e.GetPosition(this);
                if (Orientation == System.Windows.Controls.Orientation.Vertical)
                {
                    Expose = 1.0f - (float)(pos.Y / ActualHeight);
                }
                else
                {
                    Expose = 1.0f - (float)(pos.X / ActualWidth);
                }
            }

            // Capture is taken whatever button was pressed and released in OnMouseUp, so
            // OnMouseMove keeps receiving moves during a drag.
            System.Windows.Input.Mouse.Capture(this);

            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
            base.OnMouseUp(e);
        }

        public ExposeChooser()
        {
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Coercion runs before ExposeChanged, so the callback only ever sees clamped values.
        /// ExposeChanged is not invoked for the default of 1.0, so Color and ColorBrush keep their
        /// red defaults until Expose first changes.
        /// </summary>
        public static readonly DependencyProperty ExposeProperty =
                DependencyProperty.Register("Expose", typeof(float), typeof(ExposeChooser), new FrameworkPropertyMetadata(1.0f, ExposeChanged, ExposeCoerce));
        public float Expose
        {
            get { return (float)GetValue(ExposeProperty); }
            set { SetValue(ExposeProperty, value); }
        }
        public static void ExposeChanged(object o, DependencyPropertyChangedEventArgs e)
        {
            var ec = (ExposeChooser)o;
            ec.UpdateExposeOffset();
            ec.UpdateColor();
        }
        /// <summary>
        /// Clamps to the range [0, 1]: -0.2 becomes 0, 1.3 becomes 1, and 0.4 is kept. NaN fails
        /// both comparisons and passes through unchanged.
        /// </summary>
        public static object ExposeCoerce(DependencyObject d, object Expose)
        {
            var s = (float)Expose;
            if (s < 0.0)
                return 0.0f;

            if (s > 1.0)
                return 1.0f;

            return s;
        }

        public static readonly DependencyProperty ExposeOffsetProperty =
                DependencyProperty.Register("ExposeOffset", typeof(float), typeof(ExposeChooser), new UIPropertyMetadata(0.0f));
        /// <summary>
        /// Only UpdateExposeOffset sets this. It is meant for bindings such as a marker's position.
        /// </summary>
        public float ExposeOffset
        {
            get { return (float)GetValue(ExposeOffsetProperty); }
            private set { SetValue(ExposeOffsetProperty, value); }
        }
        private void UpdateExposeOffset()
        {
            var val = (float)this.ActualHeight;
            if (Orientation == System.Windows.Controls.Orientation.Horizontal)
                val = (float)this.ActualWidth;
            // Example: vertical with a height of 200 and Expose at 0.75 gives 200 - 150 = 50. That
            // is the same Y that produced 0.75 in the mouse mapping.
            ExposeOffset = val - val * Expose;
        }

        public static readonly DependencyProperty ColorProperty =
                DependencyProperty.Register("Color", typeof(Color), typeof(ExposeChooser), new UIPropertyMetadata(Colors.Red));
        public static readonly DependencyProperty ColorBrushProperty =
                DependencyProperty.Register("ColorBrush", typeof(SolidColorBrush), typeof(ExposeChooser), new UIPropertyMetadata(Brushes.Red));

        private void UpdateColor()
        {
            // Expose becomes the alpha of black, with RGB at 0. For example, 0.5 gives
            // Math.Round(127.5) = 128.
            Color = Color.FromArgb((byte)(Math.Round(Expose * 255)), 0, 0, 0);
            ColorBrush = new System.Windows.Media.SolidColorBrush(Color);
        }
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            private set { SetValue(ColorProperty, value); }
        }    
        public SolidColorBrush ColorBrush
        {
            get { return (SolidColorBrush)GetValue(ColorBrushProperty); }
            private set { SetValue(ColorBrushProperty, value); }
        }

        /// <summary>
        /// The gradient stop at 0 (transparent) sits at the top or left and the stop at 1 (opaque
        /// black) at the far end. It fills the whole element.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var lbr = new System.Windows.Media.LinearGradientBrush();
            lbr.StartPoint = new System.Windows.Point(0, 0);

            if (Orientation == System.Windows.Controls.Orientation.Vertical)
                lbr.EndPoint = new System.Windows.Point(0, 1);
            else
                lbr.EndPoint = new System.Windows.Point(1, 0);

            lbr.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromArgb(0, 0, 0, 0), 0.0));
            lbr.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromArgb(255, 0, 0, 0), 1.0));

            dc.DrawRectangle(lbr, null, new System.Windows.Rect(0.0, 0.0, ActualWidth, ActualHeight));

            // ExposeOffset depends on ActualHeight or ActualWidth, so it is recomputed whenever
            // the element renders.
            UpdateExposeOffset();
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // Recomputed on every arrange pass as well, so the offset follows layout changes even
            // without a new Expose.
            UpdateExposeOffset();
            return base.ArrangeOverride(finalSize);
        }
    }
}
