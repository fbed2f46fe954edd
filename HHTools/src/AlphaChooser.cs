using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace HHTools
{
    /// <summary>
    /// Alpha strip: a strip taller than wide (the colour dialog's 24x256) runs from opaque at the
    /// top to transparent at the bottom, a wide one from transparent at the left to opaque at the
    /// right. A click or a drag picks the alpha under the pointer.
    /// </summary>
    public class AlphaChooser : StripChooser
    {
        public static readonly DependencyProperty AlphaProperty = DependencyProperty.Register("Alpha", typeof(float), typeof(AlphaChooser),
            new FrameworkPropertyMetadata(1.0f, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public float Alpha
        {
            get { return (float)GetValue(AlphaProperty); }
            set { SetValue(AlphaProperty, value); }
        }

        bool IsVertical { get { return ActualHeight > ActualWidth; } }

        protected override void Pick(MouseEventArgs e)
        {
            Point pos = e.GetPosition(this);
            double a = IsVertical ? 1.0 - pos.Y / ActualHeight : pos.X / ActualWidth;
            Alpha = (float)Math.Max(0.0, Math.Min(1.0, a));
        }

        protected override void OnRender(DrawingContext dc)
        {
            LinearGradientBrush lbr = IsVertical
                ? new LinearGradientBrush(Colors.Black, Color.FromArgb(0, 0, 0, 0), 90.0)
                : new LinearGradientBrush(Color.FromArgb(0, 0, 0, 0), Colors.Black, 0.0);
            Rect all = new Rect(0, 0, ActualWidth, ActualHeight);
            dc.DrawRectangle(Brushes.White, null, all);
            dc.DrawRectangle(lbr, null, all);
            Rect mark = IsVertical ? new Rect(0, (1 - Alpha) * ActualHeight - 2, ActualWidth, 4) : new Rect(Alpha * ActualWidth - 2, 0, 4, ActualHeight);
            dc.DrawRectangle(Brushes.White, new Pen(Brushes.Red, 1), mark);
        }
    }
}
