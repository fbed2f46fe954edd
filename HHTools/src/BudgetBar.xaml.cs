/*
 * Paints a budget gauge: OnRender fills the control with one colour that shifts from light green
 * toward red as Budget rises from 0 to 1, then draws a thin black marker at the Budget fraction of
 * the width. Budget is a plain property, so setting it does not repaint; callers call Refresh
 * afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HHTools
{
  /// <summary>
  /// Interaction logic for BudgetBar.xaml
  /// </summary>
  public partial class BudgetBar : UserControl
  {
    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(BudgetBar), new UIPropertyMetadata(Orientation.Vertical));
    public Orientation Orientation {
      get
      {
        return (Orientation)GetValue(OrientationProperty);
      }
      set
      {
        SetValue(OrientationProperty, value);
      }
    }
    public float Budget { get; set; }
    SolidColorBrush BlackColor;
    SolidColorBrush WhiteColor;

    public BudgetBar()
    {
      Budget = 0;
      InitializeComponent();
      BlackColor = new SolidColorBrush(Colors.Black);
      WhiteColor = new SolidColorBrush(Colors.White);
    }
    /// <summary>
    /// Invalidating forces WPF to call OnRender again with the current Budget.
    /// </summary>
    public void Refresh()
    {
      this.InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
      // Clamped to 0..1 so Convert.ToByte stays within 0..255; at 0 the colour is 153, 255, 140.
      float b = Math.Max(0.0f, Math.Min(1.0f, Budget));
      byte red = Convert.ToByte(255 * (0.6f + b * 0.39999998f));
      byte green = Convert.ToByte(255 * (1.0f + b * -0.8f));
      byte blue = Convert.ToByte(255 * (0.55f + b * -0.45000002f));
      SolidColorBrush color = new SolidColorBrush(Color.FromArgb(255, red, green, blue));
      dc.DrawRectangle(WhiteColor, null, new Rect(0, 0, ActualWidth, ActualHeight));
      dc.DrawRectangle(color, null, new Rect(0, 0, ActualWidth, ActualHeight));
      // The 2-unit-wide marker starts one unit left of the Budget point so it is centred on it.
      dc.DrawRectangle(BlackColor, null, new Rect(ActualWidth * Budget - 1, 0, 2, ActualHeight));
    }
    protected override Size ArrangeOverride(Size finalSize)
    {
      return base.ArrangeOverride(finalSize);
    }
  }
}
