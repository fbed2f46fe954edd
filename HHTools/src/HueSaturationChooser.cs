/*
 * ColorPickerUtil scales float vectors by their largest element. HueSaturationChooser paints a hue
 * spectrum from left to right, with a white overlay that grows opaque toward the bottom. It maps
 * pointer presses and drags to Hue (x) and Saturation (y, where the top gives 1). After each press
 * or drag step it calls UpdateColor, which builds Color and ColorBrush from FColor.FromHSV at full
 * value. Changes to Hue and Saturation also move HueOffset and SaturationOffset, pixel positions
 * inset by OffsetPadding, and render refreshes both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace HHTools
{
    public static class ColorPickerUtil
    {
        /// <summary>
        /// Returns the largest element, not a Euclidean length. For example, [0.2, 0.9, 0.5] gives
        /// 0.9.
        /// </summary>
        public static float Magnitude(HHBaseObjectVector<float> vectors)
        {
            float magnitude = vectors[0];
            for (int i = 1; i < vectors.Count; i++)
            {
                if (vectors[i] > magnitude)
                {
                    magnitude = vectors[i];
                }
            }

            return magnitude;
        }

        public static void Normalize(HHBaseObjectVector<float> vectors)
        {
            float l = Magnitude(vectors);
            // Each element is divided by the largest one, so [2, 4] becomes [0.5, 1]. If the
            // largest is 0, oneOverMag is infinity and zero elements become NaN.
            float oneOverMag = 1.0f / l;
            for (int i = 0; i < vectors.Count; i++)
            {
                vectors[i] *= oneOverMag;
            }
        }

        public static Color ColorFromString(string S)
        {
            Color c = new Color();


            return c;
        }
        public static string StringFromColor(Color c)
        {
            string S = "";

            return S;
        }
    }

    public class HueSaturationChooser : FrameworkElement
    {
        /// <summary>
        /// Inset used only by UpdateHueOffset and UpdateSaturationOffset to place the offsets
        /// inside the painted area.
        /// </summary>
        public static readonly DependencyProperty OffsetPaddingProperty =
            DependencyProperty.Register("OffsetPadding", typeof(Thickness), typeof(HueSaturationChooser), new UIPropertyMetadata(new Thickness(0.0)));

        public Thickness OffsetPadding
        {
            get { return (Thickness)GetValue(OffsetPaddingProperty); }
            set { SetValue(OffsetPaddingProperty, value); }
        }



        /// <summary>
        /// The getter is private, so outside code can set Hue but not read it. HueChanged moves
        /// only HueOffset. Color changes only when UpdateColor runs. Hue has no coercion, so
        /// positions past the edges pass values outside 0..1 to FromHSV.
        /// </summary>
        public static readonly DependencyProperty HueProperty =
            DependencyProperty.Register("Hue", typeof(float), typeof(HueSaturationChooser), new FrameworkPropertyMetadata(0.0f, FrameworkPropertyMetadataOptions.AffectsRender, HueChanged));
        public float Hue
        {
            private get { return (float)GetValue(HueProperty); }
            set { SetValue(HueProperty, value); }
        }
        public static void HueChanged(object o, DependencyPropertyChangedEventArgs e)
        {
            var hsc = (HueSaturationChooser)o;
            hsc.UpdateHueOffset();
        }

        // Using a DependencyProperty as the backing store for SaturationOffset.  This enables animation, styling, binding, etc... 
        public static readonly DependencyProperty SaturationOffsetProperty =
            DependencyProperty.Register("SaturationOffset", typeof(float), typeof(HueSaturationChooser), new UIPropertyMetadata(0.0f));

        public float SaturationOffset
        {
            get { return (float)GetValue(SaturationOffsetProperty); }
            set { SetValue(SaturationOffsetProperty, value); }
        }


        /// <summary>
        /// Default 1, clamped to [0, 1] by SaturationCoerce before SaturationChanged runs.
        /// </summary>
        public static readonly DependencyProperty SaturationProperty =
            DependencyProperty.Register("Saturation", typeof(float), typeof(HueSaturationChooser), new FrameworkPropertyMetadata(1.0f, SaturationChanged, SaturationCoerce));
        public float Saturation
        {
            get { return (float)GetValue(SaturationProperty); }
            set { SetValue(SaturationProperty, value); }
        }
        public static void SaturationChanged(object o, DependencyPropertyChangedEventArgs e)
        {
            var hsc = (HueSaturationChooser)o;
            hsc.UpdateSaturationOffset();
        }
        public static object SaturationCoerce(DependencyObject d, object saturation)
        {
            var s = (float)saturation; 
            if (s < 0.0)
                return 0.0f;

            if (s > 1.0)
                return 1.0f;

            return s;
        }

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(HueSaturationChooser), new UIPropertyMetadata(Colors.Red));
        public static readonly DependencyProperty ColorBrushProperty =
            DependencyProperty.Register("ColorBrush", typeof(SolidColorBrush), typeof(HueSaturationChooser), new UIPropertyMetadata(Brushes.Red));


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


        public static readonly DependencyProperty HueOffsetProperty =
            DependencyProperty.Register("HueOffset", typeof(float), typeof(HueSaturationChooser), new UIPropertyMetadata(0.0f));

        public float HueOffset
        {
            get { return (float)GetValue(HueOffsetProperty); }
            set { SetValue(HueOffsetProperty, value); }
        }

        private void UpdateSaturationOffset()
        {
            // The top of the padded area is Saturation 1 and the bottom is 0. Example: height 200,
            // Top and Bottom padding 10, Saturation 0.25 gives 10 + 180 - 45 = 145.
            SaturationOffset = (float)(OffsetPadding.Top + (this.ActualHeight - (OffsetPadding.Bottom + OffsetPadding.Top)) - ((this.ActualHeight - (OffsetPadding.Bottom + OffsetPadding.Top)) * Saturation));
        }
        private void UpdateHueOffset()
        {
            // Example: width 300, Left and Right padding 10, Hue 0.5 gives 10 + 280 × 0.5 = 150.
            HueOffset = (float)(OffsetPadding.Left + (this.ActualWidth - (OffsetPadding.Right + OffsetPadding.Left)) * Hue);
        }

        protected override void OnRender(DrawingContext dc)
        {

            var lbr = new System.Windows.Media.LinearGradientBrush();
            // The brush runs from right (offset 0) to left (offset 1). Reading left to right, this
            // gives red, yellow, green, cyan, blue, magenta and red again.
            lbr.StartPoint = new System.Windows.Point(1, 0);
            lbr.EndPoint = new System.Windows.Point(0, 0);

            lbr.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromRgb(255, 0, 0), 1.0));
            lbr.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromRgb(255, 255, 0), 0.85));
            lbr.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromRgb(0, 255, 0), 0.66));
            lbr.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromRgb(0, 255, 255), 0.50));
            lbr.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromRgb(0, 0, 255), 0.33));
            lbr.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromRgb(255, 0, 255), 0.16));
            lbr.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromRgb(255, 0, 0), 0.0));
            dc.DrawRectangle(lbr, null, new System.Windows.Rect(0.0, 0.0, ActualWidth, ActualHeight));




            var lbr2 = new System.Windows.Media.LinearGradientBrush();
            lbr2.StartPoint = new System.Windows.Point(0, 0);
            lbr2.EndPoint = new System.Windows.Point(0, 1);

            // Transparent white at the top and opaque white at the bottom, so colors wash toward
            // white as the pointer moves down. This matches Saturation falling to 0.
            lbr2.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromArgb(255, 255, 255, 255), 1.0));
            lbr2.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromArgb(0, 255, 255, 255), 0.0));

            dc.DrawRectangle(lbr2, null, new System.Windows.Rect(0.0, 0.0, ActualWidth, ActualHeight));



            // Both offsets depend on the actual size, so they are refreshed on each render.
            UpdateSaturationOffset();
            UpdateHueOffset();
        }



        public void UpdateColor()
        {
            // Value is fixed at 1, so only hue and saturation vary here.
            var c = FColor.FromHSV(Hue, Saturation, 1.0f);

            var nc = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
            // Each channel is scaled by 255 and truncated by the byte cast, so 0.5 gives 127 and
            // 1.0 gives 255.
            nc.R = (byte)(c.R * 255);
            nc.G = (byte)(c.G * 255);
            nc.B = (byte)(c.B * 255);
            nc.A = (byte)(c.A * 255);

            Color = nc;
            ColorBrush = new System.Windows.Media.SolidColorBrush(nc);

        }



        protected override void OnMouseMove(MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point pt = e.GetPosition(this);
                // Example: width 300 with no Right padding and X = 150 gives Hue 0.5. Height 200
                // with no Bottom padding and Y = 50 gives Saturation (200 - 50) / 200 = 0.75.
                Hue = ((float)(pt.X/(this.ActualWidth-OffsetPadding.Right)));
                Saturation = ((float)(((this.ActualHeight - (OffsetPadding.Bottom)) - pt.Y) / (this.ActualHeight - OffsetPadding.Bottom)));
                UpdateColor();

            }


            base.OnMouseMove(e);
        }
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {

            // Unlike OnMouseMove, this does not check which button was pressed, so any button sets
            // Hue and Saturation and captures the mouse.
            Point pt = e.GetPosition(this);
                Hue = ((float)(pt.X / (this.ActualWidth - OffsetPadding.Right)));
                Saturation = ((float)(((this.ActualHeight - (OffsetPadding.Bottom)) - pt.Y) / (this.ActualHeight - OffsetPadding.Bottom)));
                UpdateColor();
            this.CaptureMouse();

            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Ends the capture taken in OnMouseDown, so moves outside the element stop updating
            // the color.
            this.ReleaseMouseCapture();
            base.OnMouseUp(e);
        }
    }
}
