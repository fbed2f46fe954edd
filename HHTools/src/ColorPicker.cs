/*
 * Holds a colour as float channels and converts it to and from HSV, and provides a WPF control
 * that edits a colour through Hue, Saturation, Intensity and Alpha dependency properties. FColor
 * keeps R, G, B and A, with Dimension deciding whether alpha is part of its vector form. In
 * ColorPicker each property is coerced into range before its change callback runs. Intensity may
 * exceed 1 and is tied to the 0–1 Expose fraction by Intensity = Expose * MaximumExposure. Any
 * change to Hue, Saturation, Alpha or Intensity ends in UpdateColorHSB, which rebuilds ColorBrush
 * and raises ValueChangedHandler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools
{
    public class FColor : DependencyObject
    {
        public int Dimension = 0;
        /// <summary>
        /// Dimension copies the vector's count, so any vector longer than three reads its fourth
        /// entry as alpha; a three-entry vector gets an opaque alpha of 1.
        /// </summary>
        public FColor(HHBaseObjectVector<float> v)
        {
            Dimension = v.Count;
            R = v[0]; G = v[1]; B = v[2];
            if (Dimension > 3)
            {
                A = v[3];
            }
            else
            {
                A = 1.0f;
            }
        }
        public FColor(float r, float g, float b, float a)
        {
            Dimension = 4;
            R = r; G = g; B = b; A = a;
        }

        public FColor(float r, float g, float b)
        {
            Dimension = 3;
            R = r; G = g; B = b; A = 1.0f;
        }
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }

        /// <summary>
        /// Appends A only when Dimension exceeds 3, so a colour built from three values converts
        /// back to three values.
        /// </summary>
        public HHBaseObjectVector<float> List()
        {
            HHBaseObjectVector<float> temp = new HHBaseObjectVector<float>();
            temp.Add(R);
            temp.Add(G);
            temp.Add(B);
            if (Dimension > 3)
            {
                temp.Add(A);
            }
            return temp;
        }

        #region Conversions between HSV and RGB(A)

        /// <summary>
        /// Hue is a fraction of a full turn, and zero saturation leaves a grey of val in every
        /// channel. Example: hue 0.5, sat 1, val 1 gives hue*6 = 3, sector 3, fraction 0, p = 0, q
        /// = 1, so the result is r 0, g 1, b 1 (cyan).
        /// </summary>
        public static FColor FromHSV(float hue, float sat, float val)
        {
            float r = val, g = val, b = val;
            if (sat != 0)
            {
                // A hue of exactly 1 wraps to 0 (red). The wrap runs once, so a sector outside 0–5
                // matches no case and keeps the grey values.
                if (hue >= 1)
                    hue--;
                hue *= 6;
                int sector = (int)hue;
                float fraction = hue - sector;
                // p is the lowest channel in the sector, q falls and t rises as fraction goes from
                // 0 to 1.
                float p = val * (1 - sat);
                float q = val * (1 - sat * fraction);
                float t = val * (1 - sat * (1 - fraction));
                switch (sector)
                {
                    case (0):
                        r = val;
                        g = t;
                        b = p;
                        break;
                    case (1):
                        r = q;
                        g = val;
                        b = p;
                        break;
                    case (2):
                        r = p;
                        g = val;
                        b = t;
                        break;
                    case (3):
                        r = p;
                        g = q;
                        b = val;
                        break;
                    case (4):
                        r = t;
                        g = p;
                        b = val;
                        break;
                    case (5):
                        r = val;
                        g = p;
                        b = q;
                        break;
                }
            }
            return new FColor(r, g, b);
        }
        /// <summary>
        /// Forces Dimension to 4 so List and callers see the alpha channel.
        /// </summary>
        public  static FColor FromHSVA(float hue, float sat, float val, float a)
        {
            FColor temp = FromHSV(hue, sat, val);
            temp.A = a;
            temp.Dimension = 4;
            return temp;
        }


        /// <summary>
        /// val is the largest channel, and sat is (max - min) / max. Hue comes from the channel
        /// that is largest, in sixths of a turn. Example: R 1, G 0.5, B 0 gives delta 1, sat 1, hue
        /// (1/6)*0.5 ≈ 0.083. Black or grey returns hue 0 and sat 0.
        /// </summary>
        public  void ToHSV(out float hue, out float sat, out float val)
        {      
            float delta;
            float min;
            float h = 0, s, v;
            float r = R, g = G, b = B;
            float max = (float)Math.Max(Math.Max(r, g), b);

            min = (float)Math.Min(Math.Min(r, g), b);

            h = 0;
            s = 0;
            v = max;

            if (v > 0)
            {
                delta = max - min;
                if (delta > 0)
                {
                    s = delta / max;

                    // Scales a channel difference so that a full delta spans one sixth of the hue
                    // circle.
                    float oneDelta = 1.0f / 6.0f / delta;

                    // On ties the red branch wins, then green.
                    if (max == r)
                    {
                        h = oneDelta * (g - b);
                    }
                    else if (max == g)
                    {
                        h = oneDelta * (b - r) + (1.0f / 3.0f);
                    }
                    else
                    {
                        h = oneDelta * (r - g) + (2.0f / 3.0f);
                    }
                    // Red-dominant colours with blue above green come out negative. For example R
                    // 1, G 0, B 0.5 gives -0.083, which becomes 0.917.
                    if (h < 0)
                    {
                        h += 1;
                    }
                }
            }
            hue = h; sat = s; val = v;
        }

        /// <summary>
        /// Converts from RGBA to HSVA
        /// </summary>
        public void ToHSVA(out float hue, out float sat, out float val, out float a)
        {
            // Alpha is copied whatever Dimension is.
            this.ToHSV(out hue, out sat, out val);
            a = this.A;
        }
        #endregion
    }

    public class ColorPicker : UserControl
    {
        /// <summary>
        /// Change callback UpdateColorBrush has an empty body; the brush is only written by
        /// UpdateColorHSB.
        /// </summary>
        public static readonly DependencyProperty ColorBrushProperty =
            DependencyProperty.Register("ColorBrush", typeof(SolidColorBrush), typeof(ColorPicker),
            new UIPropertyMetadata(Brushes.Black, UpdateColorBrush));

        /// <summary>
        /// Single delegate called by TriggerColorModificationEvent after every brush rebuild.
        /// </summary>
        public EventHandler ValueChangedHandler = null;
        /// <summary>
        /// Only the value 4 makes Value's getter include Alpha; otherwise it returns a
        /// three-channel colour.
        /// </summary>
        public int Dimension;
        public int NColors = 0;

        public ColorPicker()
        {
            this.EnableHDR = true;
        }

        public ColorPicker(bool enableHDR)
        {
            this.EnableHDR = enableHDR;
        }

        /// <summary>
        /// Defaults are Expose 1, MaximumExposure 1, Intensity 0, Hue 0, Saturation 1 and Alpha 1.
        /// WPF runs each coerce callback before the matching change callback, and calls it only
        /// when the coerced value actually changes.
        /// </summary>
        static ColorPicker()
        {
            ColorPicker.ExposeProperty = DependencyProperty.Register("Expose", typeof(float), typeof(ColorPicker),
                new FrameworkPropertyMetadata(1.0f, new PropertyChangedCallback(ColorPicker.UpdateExposure), new CoerceValueCallback(ColorPicker.ExposeCoerce)));
            ColorPicker.MaximumExposureProperty = DependencyProperty.Register("MaximumExposure", typeof(float), typeof(ColorPicker),
                new FrameworkPropertyMetadata(1.0f, new PropertyChangedCallback(ColorPicker.UpdateMaxExposure), new CoerceValueCallback(ColorPicker.MaximumExposureCoerce)));
            ColorPicker.IntensityProperty = DependencyProperty.Register("Intensity", typeof(float), typeof(ColorPicker),
                new FrameworkPropertyMetadata(0.0f, new PropertyChangedCallback(ColorPicker.UpdateIntensity), new CoerceValueCallback(ColorPicker.IntensityCoerce)));
            ColorPicker.HueProperty = DependencyProperty.Register("Hue", typeof(float), typeof(ColorPicker),
                new FrameworkPropertyMetadata(0.0f, new PropertyChangedCallback(ColorPicker.UpdateColorHSB), new CoerceValueCallback(ColorPicker.HueCoerce)));
            ColorPicker.SaturationProperty = DependencyProperty.Register("Saturation", typeof(float), typeof(ColorPicker),
                new FrameworkPropertyMetadata(1.0f, new PropertyChangedCallback(ColorPicker.UpdateColorHSB), new CoerceValueCallback(ColorPicker.SaturationCoerce)));
            ColorPicker.AlphaProperty = DependencyProperty.Register("Alpha", typeof(float), typeof(ColorPicker),
                new FrameworkPropertyMetadata(1.0f, new PropertyChangedCallback(ColorPicker.UpdateColorHSB), new CoerceValueCallback(ColorPicker.AlphaCoerce)));
        }



        public SolidColorBrush ColorBrush
        {
            get { return (SolidColorBrush)GetValue(ColorBrushProperty); }
            set { SetValue(ColorBrushProperty, value); }
        }

        public static void UpdateColorBrush(object o, DependencyPropertyChangedEventArgs e)
        {
        }

        public FColor Value
        {
            get
            {
                if (this.Dimension == 4)
                {
                    return FColor.FromHSVA(this.Hue, this.Saturation, this.Intensity, this.Alpha);
                }
                else
                {
                    return FColor.FromHSV(this.Hue, this.Saturation, this.Intensity);
                }
            }
            // MaximumExposure is set first so that the later Expose division uses the new range. A
            // value up to 1 keeps a range of 1; brighter values get twice their intensity.
            // Example: v 3 gives MaximumExposure 6, Intensity 3 and Expose 0.5. Each changed
            // property runs its callback, so ValueChangedHandler can fire more than once per
            // assignment.
            set
            {
                float h = 0, s = 0, v = 0, a = 0;
                value.ToHSVA(out h, out s, out v, out a);
                float maxExp = (v <= 1.0f) ? 1 : v * 2;
                this.MaximumExposure = maxExp;
                this.Hue = h; this.Saturation = s; this.Intensity = v; this.Alpha = a;
                this.Expose = this.Intensity / this.MaximumExposure;
            }
        }

        public void TriggerColorModificationEvent()
        {
            if (ValueChangedHandler != null) ValueChangedHandler(this, EventArgs.Empty);
        }

        public static readonly DependencyProperty ExposeProperty;
        public float Expose
        {
            get { return (float)GetValue(ExposeProperty); }
            set { SetValue(ExposeProperty, value); }
        }
        /// <summary>
        /// Clamps Expose to the 0–1 slider range.
        /// </summary>
        public static object ExposeCoerce(DependencyObject d, object intensity)
        {
            float r = (float)intensity;
            if (r < 0.0f)
            {
                return 0.0f;
            }
            if (r > 1.0f)
            {
                return 1.0f;
            }
            return r;
        }
        /// <summary>
        /// Intensity is derived from Expose. Setting it calls UpdateIntensity, which writes Expose
        /// back; because WPF skips unchanged values, the round trip stops there.
        /// </summary>
        public static void UpdateExposure(object o, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker cp = (ColorPicker)o;
            cp.Intensity = cp.Expose * cp.MaximumExposure;
        }

        public static readonly DependencyProperty MaximumExposureProperty;
        public float MaximumExposure
        {
            get { return (float)GetValue(MaximumExposureProperty); }
            set { SetValue(MaximumExposureProperty, value); }
        }
        /// <summary>
        /// Only negative values are clamped. There is no upper bound, so HDR ranges can grow
        /// freely.
        /// </summary>
        public static object MaximumExposureCoerce(DependencyObject d, object maxExposure)
        {
            float r = (float)maxExposure;

            if (r < 0.0f)
            {
                return 0.0f;
            }

            return r;
        }
        public static void UpdateMaxExposure(object o, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker cp = (ColorPicker)o;
            // A zero range skips the division and leaves Expose as it was.
            if (cp.MaximumExposure > 0)
            {
                cp.Expose = cp.Intensity / cp.MaximumExposure;
            }
        }

        public bool EnableHDR { get; set; }

        public static readonly DependencyProperty IntensityProperty;
        public float Intensity
        {
            get { return (float)GetValue(IntensityProperty); }
            set { SetValue(IntensityProperty, value); }
        }
        /// <summary>
        /// Keeps Intensity non-negative but allows values above 1 for HDR colours.
        /// </summary>
        public static object IntensityCoerce(DependencyObject d, object intensity)
        {
            float r = (float)intensity;
            if (r < 0.0f)
            {
                return 0.0f;
            }
            return r;
        }
        /// <summary>
        /// Recomputes Expose for the current range, then refreshes the brush.
        /// </summary>
        public static void UpdateIntensity(object o, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker cp = (ColorPicker)o;
            if (cp.MaximumExposure > 0)
            {
                cp.Expose = cp.Intensity / cp.MaximumExposure;
            }
            UpdateColorHSB(o, e);
        }

        public static readonly DependencyProperty HueProperty;
        public float Hue
        {
            get { return (float)GetValue(HueProperty); }
            set { SetValue(HueProperty, value); }
        }
        /// <summary>
        /// Hue 1.0 is allowed and renders as red, because FromHSV wraps it to 0.
        /// </summary>
        public static object HueCoerce(DependencyObject d, object Hue)
        {
            float r = (float)Hue;
            if (r < 0.0f)
            {
                return 0.0f;
            }
            if (r > 1.0f)
            {
                return 1.0f;
            }
            return r;
        }

        public static readonly DependencyProperty SaturationProperty;
        public float Saturation
        {
            get { return (float)GetValue(SaturationProperty); }
            set { SetValue(SaturationProperty, value); }
        }
        public static object SaturationCoerce(DependencyObject d, object Saturation)
        {
            float r = (float)Saturation;
            if (r < 0.0f)
            {
                return 0.0f;
            }
            if (r > 1.0f)
            {
                return 1.0f;
            }
            return r;
        }

        public static readonly DependencyProperty AlphaProperty;
        public float Alpha
        {
            get { return (float)GetValue(AlphaProperty); }
            set { SetValue(AlphaProperty, value); }
        }
        public static object AlphaCoerce(DependencyObject d, object Alpha)
        {
            float r = (float)Alpha;
            if (r < 0.0f)
            {
                return 0.0f;
            }
            if (r > 1.0f)
            {
                return 1.0f;
            }
            return r;
        }

        /// <summary>
        /// Used to update the colors
        /// </summary>
        public static void UpdateColorHSB(object o, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker cp = (ColorPicker)o;

            // Intensity is capped at 1 for display, so any HDR intensity shows at full brightness
            // with the same hue.
            FColor newColor = FColor.FromHSVA(cp.Hue, cp.Saturation, (cp.Intensity > 1.0f) ? 1.0f : cp.Intensity, cp.Alpha);

            // Starts from opaque white and overwrites every channel. The byte casts truncate, so
            // 0.999 * 255 = 254.7 becomes 254. Clamped inputs keep each product within 0–255.
            System.Windows.Media.Color mediaColor = Color.FromArgb(255, 255, 255, 255);
            mediaColor.R = (byte)(newColor.R * 255);
            mediaColor.G = (byte)(newColor.G * 255);
            mediaColor.B = (byte)(newColor.B * 255);
            mediaColor.A = (byte)(newColor.A * 255);

            // A new brush is assigned on every change, so bindings to ColorBrush are notified each
            // time.
            cp.ColorBrush = new SolidColorBrush(mediaColor);
            cp.TriggerColorModificationEvent();
        }
    }
}
