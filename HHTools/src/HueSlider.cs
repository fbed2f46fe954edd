using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HHTools
{
    /// <summary>
    /// The hue row of a ColorEditorExtended: a HueChooser strip.
    /// </summary>
    public class HueSlider : Border
    {
        public HueChooser HUEChooser { get; private set; }

        public HueSlider()
        {
            HUEChooser = new HueChooser { Height = 16 };
            Child = HUEChooser;
        }
    }

    /// <summary>
    /// Horizontal hue strip, hue 0 (red) at the left to 1 (red again) at the right; a click or a
    /// drag picks the hue under the pointer.
    /// </summary>
    public class HueChooser : StripChooser
    {
        public static readonly DependencyProperty HueProperty = DependencyProperty.Register("Hue", typeof(float), typeof(HueChooser),
            new FrameworkPropertyMetadata(0.0f, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public float Hue
        {
            get { return (float)GetValue(HueProperty); }
            set { SetValue(HueProperty, value); }
        }

        protected override void Pick(MouseEventArgs e)
        {
            Hue = (float)Math.Max(0.0, Math.Min(1.0, e.GetPosition(this).X / ActualWidth));
        }

        protected override void OnRender(DrawingContext dc)
        {
            LinearGradientBrush lbr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
            for (int i = 0; i <= 6; i++)
            {
                FColor c = FColor.FromHSV(i / 6.0f, 1.0f, 1.0f);
                lbr.GradientStops.Add(new GradientStop(Color.FromRgb((byte)(c.R * 255), (byte)(c.G * 255), (byte)(c.B * 255)), i / 6.0));
            }
            dc.DrawRectangle(lbr, null, new Rect(0, 0, ActualWidth, ActualHeight));
            dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), new Rect(Hue * ActualWidth - 2, 0, 4, ActualHeight));
        }
    }
}
