/*
 * Slider-like element holding a float Value between Minimum and Maximum, set by the mouse position
 * along a vertical or horizontal axis. Mouse down and drag pass the pointer through
 * MapPointToValue, which removes ValueMargin at each end, clamps to 0..1, scales into the range
 * and can round to a whole number. The Value setter then clamps again. Any change of Value,
 * Minimum or Maximum, and each arrange and render, recomputes ValueOffset, the pixel position of
 * the value along the axis. The element itself paints only a thin gradient strip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using HHTools.Controls.Timeline;
using HHTools.Utils;
using ICSharpCode.AvalonEdit.Utils;

namespace HHTools
{
    public class FloatChooser : FrameworkElement
    {
        /// <summary>
        /// True only during the SetValue call inside the Value setter, which includes the time the
        /// FloatChanged callback runs for that write.
        /// </summary>
        public bool m_UpdatingSlider = false;
        /// <summary>
        /// Raised with a null sender during drags with the left button down, but not on the initial
        /// mouse-down.
        /// </summary>
        public EventHandler EventSliderChanged;
        public LinearGradientBrush BackgroundBrush;
        public Pen BorderPen { get; set; }
        /// <summary>
        /// Records whether this element already holds mouse capture for the current press, so a
        /// drag captures only once.
        /// </summary>
        bool _IsMouseCaptured = false;

        /// <summary>
        /// Pixels left unused at each end of the axis, applied both when mapping the pointer to a
        /// value and when computing ValueOffset.
        /// </summary>
        public float ValueMargin = 6.0f;
        public bool IsInteger = false;

        //---------------------------------------------------------------------
        public FloatChooser()
        {
            BorderPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 30, 30, 30)), 1.0);
            SnapsToDevicePixels = true;
            IsHitTestVisible = true;
            ValueMargin = 6.0f;

            // Generation of the gradient brush
            BackgroundBrush = new LinearGradientBrush();
            BackgroundBrush.StartPoint = new Point(0, 0);
            BackgroundBrush.EndPoint = new Point(0, 1);
            BackgroundBrush.GradientStops.Add(new GradientStop(Color.FromArgb(221, 16, 16, 16), 0.0));
            BackgroundBrush.GradientStops.Add(new GradientStop(Color.FromArgb(221, 51, 51, 51), 0.25));
            BackgroundBrush.GradientStops.Add(new GradientStop(Color.FromArgb(221, 51, 51, 51), 0.75));
            BackgroundBrush.GradientStops.Add(new GradientStop(Color.FromArgb(119, 128, 128, 128), 1));
        }
        //---------------------------------------------------------------------
        //-----------------------------------------------------------------
        protected float MapPointToValue(Point p)
        {
            float t = 0;
            if (Orientation == Orientation.Vertical)
            {
                // In vertical mode the axis runs from top to bottom, so the top gives Minimum. For
                // example, a height of 112 with a margin of 6 leaves a span of 100, and pointer y
                // 56 gives t = 0.5.
                t = (float)Tools.RoundToFloatPrecision((p.Y - ValueMargin) / (ActualHeight - 2 * ValueMargin));
            }
            else
            {
                t = (float)Tools.RoundToFloatPrecision((p.X - ValueMargin) / (ActualWidth - 2 * ValueMargin));
            }
            // t is clamped to 0..1 before scaling, so pointers in the margins or outside the
            // element pick the nearer end. With Minimum 0 and Maximum 10, t = 0.5 gives 5.
            var value = Math.Max(0, Math.Min(1, t)) * RangeValue + Minimum;
            if (IsInteger)
            {
                // Convert.ToUInt32 rounds to the nearest whole number, with halves going to the
                // even one, so 2.5 becomes 2 and 3.5 becomes 4. A value below -0.5 throws
                // OverflowException.
                value = (float)Convert.ToUInt32(value);
            }
            return value;
        }


        //-----------------------------------------------------------------

        //-----------------------------------------------------------------
        public void EventMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!_IsMouseCaptured)
                {
                    Mouse.Capture(this);
                    _IsMouseCaptured = true;
                }
                var p = e.GetPosition(this);

                Value = MapPointToValue(p);

                if (EventSliderChanged != null)
                {
                    EventSliderChanged(null, EventArgs.Empty);
                }
            }
            // The overrides below route here, so the base handlers are called from these methods
            // instead.
            base.OnMouseMove(e);
        }
        //-----------------------------------------------------------------
        public void EventMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var p = e.GetPosition(this);
                Value = MapPointToValue(p);
            }
            // Capture is taken on any button press, even when the left button is not down and the
            // value is unchanged.
            Mouse.Capture(this);
            _IsMouseCaptured = true;
            base.OnMouseDown(e);
        }
        //-----------------------------------------------------------------
        public void EventMouseUp(MouseButtonEventArgs e)
        {
            // Clearing the flag lets the next drag take capture again.
            _IsMouseCaptured = false;
            ReleaseMouseCapture();
            base.OnMouseUp(e);
        }
        //-----------------------------------------------------------------
        protected override void OnMouseMove(MouseEventArgs e)
        {
            EventMouseMove(e);
        }
        //-----------------------------------------------------------------
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            EventMouseDown(e);
        }
        //-----------------------------------------------------------------
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            EventMouseUp(e);
        }
        //-----------------------------------------------------------------
        //-----------------------------------------------------------------
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(FloatChooser), new UIPropertyMetadata(Orientation.Vertical));
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        //-----------------------------------------------------------------
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(float), typeof(FloatChooser), new FrameworkPropertyMetadata(1.0f, new PropertyChangedCallback(FloatChanged)));

        public float Value
        {
            // The setter clamps to Minimum..Maximum, but bindings and direct SetValue calls skip
            // this wrapper and are not clamped.
            get { return (float)GetValue(ValueProperty); }
            set
            {
                var val = Math.Max(Minimum, Math.Min(Maximum, value));
                m_UpdatingSlider = true;
                SetValue(ValueProperty, val);
                m_UpdatingSlider = false;
            }
        }
        //-----------------------------------------------------------------

        private float NormalizedValue
        {
            get
            {
                // Divides by the range, so equal Minimum and Maximum give NaN or infinity, which
                // then flows into ValueOffset.
                return (Value - Minimum) / RangeValue;
            }
        }
        private float RangeValue
        {
            get
            {
                return (Maximum - Minimum);
            }
        }
        //-----------------------------------------------------------------
        public static void FloatChanged(object o, DependencyPropertyChangedEventArgs e)
        {
            // Runs for changes to Value, Minimum and Maximum, because all three register this
            // callback.
            FloatChooser slider = (FloatChooser)o;
            slider.UpdateValueOffset();
        }
        //-----------------------------------------------------------------

        //-----------------------------------------------------------------
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(float), typeof(FloatChooser), new UIPropertyMetadata(0.0f, new PropertyChangedCallback(FloatChanged)));
        public float Minimum
        {
            get { return (float)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        //-----------------------------------------------------------------
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(float), typeof(FloatChooser), new UIPropertyMetadata(1.0f, new PropertyChangedCallback(FloatChanged)));
        public float Maximum
        {
            get { return (float)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        //-----------------------------------------------------------------
        public static readonly DependencyProperty ValueOffsetProperty =
            DependencyProperty.Register("ValueOffset", typeof(float), typeof(FloatChooser), new UIPropertyMetadata(0.0f));
        public float ValueOffset
        {
            get { return (float)GetValue(ValueOffsetProperty); }
            // The setter is private because ValueOffset is written only by UpdateValueOffset.
            private set { SetValue(ValueOffsetProperty, value); }
        }

        private void UpdateValueOffset()
        {
            // Uses the height in vertical mode and the width in horizontal mode, matching the axis
            // MapPointToValue reads.
            var actualSize = (float)ActualHeight;
            if (Orientation == Orientation.Horizontal)
            {
                actualSize = (float)ActualWidth;
            }
            // For example, a width of 112, a margin of 6, Minimum 0, Maximum 10 and Value 5 give 6
            // + 100 × 0.5 = 56 pixels.
            ValueOffset = ValueMargin + (actualSize - 2 * ValueMargin) * NormalizedValue;
        }
        private void UpdateColor()
        {
        }
        protected override void OnRender(DrawingContext dc)
        {
            // The Rect arguments are x, y, width and height, giving a strip 5 units tall that
            // starts 4 from the top and spans the full width. Each one is snapped using the
            // horizontal pixel size.
            Size pixelSize = PixelSnapHelpers.GetPixelSize(this);

            dc.DrawRectangle(
                BackgroundBrush,
                null,
                new Rect(
                    PixelSnapHelpers.PixelAlign(0, pixelSize.Width),
                    PixelSnapHelpers.PixelAlign(4, pixelSize.Width),
                    PixelSnapHelpers.PixelAlign(ActualWidth, pixelSize.Width),
                    PixelSnapHelpers.PixelAlign(5, pixelSize.Width)
                )
            );
            // Refreshed on every render and arrange because size changes alter the offset without
            // triggering any property callback.
            UpdateValueOffset();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            UpdateValueOffset();

            return base.ArrangeOverride(finalSize);
        }
        //-----------------------------------------------------------------
    }
}
