/*
 * Sets up a slider whose positions map to values along a cube curve over 0..8, giving small values
 * more slider travel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Controls.Timeline
{
    /// <summary>
    /// Interaction logic for TimeControl.xaml
    /// </summary>
    public partial class TimeControl : UserControl
    {
    private static float range = 8;
			private static float exponent = 3;

        public TimeControl()
        {
            InitializeComponent();

            SetupTimeControl(_TimeSlider);
        }

        /// <summary>
        /// Scaled cube root, the inverse of LinearizeTicks: DeLinearizeTicks(1) = 8 * 0.5 = 4 and
        /// LinearizeTicks(4) = 1, while 0 and 8 map to themselves.
        /// </summary>
        public static double DeLinearizeTicks(double tick)
        {
            return range * Math.Pow(tick / range, 1 / exponent);
        }

        public static double LinearizeTicks(double tick)
        {
            return range * Math.Pow(tick / range, exponent);
        }

        public void SetupTimeControl(Slider slider)
        {
            // The slider runs 0..8; ticks for the values 0, 0.5, 1, 1.5 and 2 land near 0, 3.17,
            // 4, 4.58 and 5.04.
            slider.Maximum = DeLinearizeTicks(range);
            slider.Ticks.Add(DeLinearizeTicks(0));
            slider.Ticks.Add(DeLinearizeTicks(0.5));
            slider.Ticks.Add(DeLinearizeTicks(1));
            slider.Ticks.Add(DeLinearizeTicks(1.5));
            slider.Ticks.Add(DeLinearizeTicks(2));
        }

        public void On001X(object sender, EventArgs e)
        { }
        public void On01X(object sender, EventArgs e)
        { }

        public void On1X(object sender, EventArgs e)
        { }

        private void OnPause(object sender, RoutedEventArgs e)
        { }

        private void OnPlay(object sender, RoutedEventArgs e)
        { }
    }
}
