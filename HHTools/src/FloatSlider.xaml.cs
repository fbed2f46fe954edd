/*
 * A slider-like control built from a FloatChooser and two tick bars, all fed from this control's
 * own RawValue, RawMinimum, RawMaximum and Ticks dependency properties. The constructor links the
 * chooser's value and range, and each tick bar's range and tick list, to those properties, so
 * setting them on the outer control updates the inner parts together. TickPlacement toggles the
 * visibility of the top and bottom bars. The three mouse handlers pass their events straight to
 * the chooser.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using HHTools.Utils;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for FloatSlider.xaml
    /// </summary>
    public partial class FloatSlider : UserControl
    {
        /// <summary>
        /// Backing field for a plain CLR property. It starts as TickPlacement.None, but until the
        /// setter first runs, the tick bars keep the visibility given in XAML.
        /// </summary>
        private TickPlacement _TickPlacement;
        public static readonly DependencyProperty TicksProperty = DependencyProperty.Register("Ticks", typeof(DoubleCollection), typeof(FloatSlider), new PropertyMetadata());
        /// <summary>
        /// The three Raw properties all default to 0, so the range is empty until RawMinimum and
        /// RawMaximum are set.
        /// </summary>
        public static readonly DependencyProperty RawValueProperty = DependencyProperty.Register("RawValue", typeof(float), typeof(FloatSlider), new PropertyMetadata(0.0f));
        public static readonly DependencyProperty RawMinimumProperty = DependencyProperty.Register("RawMinimum", typeof(float), typeof(FloatSlider), new PropertyMetadata(0.0f));
        public static readonly DependencyProperty RawMaximumProperty = DependencyProperty.Register("RawMaximum", typeof(float), typeof(FloatSlider), new PropertyMetadata(0.0f));
        public FloatSlider()
        {
            // Must run first because it creates the named elements _FloatChooser, _TopTick and
            // _BottomTick, which the bindings below refer to.
            InitializeComponent();
            Tools.CreateBinding(Chooser, FloatChooser.ValueProperty, this, "RawValue");
            Tools.CreateBinding(Chooser, FloatChooser.MinimumProperty, this, "RawMinimum");
            Tools.CreateBinding(Chooser, FloatChooser.MaximumProperty, this, "RawMaximum");
            Tools.CreateBinding(_BottomTick, TickBar.MinimumProperty, this, "RawMinimum");
            Tools.CreateBinding(_BottomTick, TickBar.MaximumProperty, this, "RawMaximum");
            Tools.CreateBinding(_BottomTick, TickBar.TicksProperty, this, "Ticks");
            Tools.CreateBinding(_TopTick, TickBar.MinimumProperty, this, "RawMinimum");
            Tools.CreateBinding(_TopTick, TickBar.MaximumProperty, this, "RawMaximum");
            Tools.CreateBinding(_TopTick, TickBar.TicksProperty, this, "Ticks");
        }

        public FloatChooser Chooser
        {
            get { return _FloatChooser; }
        }

        /// <summary>
        /// Marked Bindable but not a dependency property, so it cannot be the target of a data
        /// binding. The setter covers all four TickPlacement values; for example, TopLeft shows
        /// only _TopTick and collapses _BottomTick.
        /// </summary>
        [Bindable(true)]
        public TickPlacement TickPlacement
        {
            get
            {
                return _TickPlacement;
            }
            set
            {
                _TickPlacement = value;
                if (_TickPlacement == TickPlacement.None)
                {
                    _TopTick.Visibility = Visibility.Collapsed;
                    _BottomTick.Visibility = Visibility.Collapsed;
                }
                else if (_TickPlacement == TickPlacement.TopLeft)
                {
                    _TopTick.Visibility = Visibility.Visible;
                    _BottomTick.Visibility = Visibility.Collapsed;
                }
                else if (_TickPlacement == TickPlacement.BottomRight)
                {
                    _TopTick.Visibility = Visibility.Collapsed;
                    _BottomTick.Visibility = Visibility.Visible;
                }
                else if (_TickPlacement == TickPlacement.Both)
                {
                    _TopTick.Visibility = Visibility.Visible;
                    _BottomTick.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// No default is given, so Ticks starts as null and the tick bars get no explicit tick
        /// positions.
        /// </summary>
        public DoubleCollection Ticks
        {
            get { return (DoubleCollection)GetValue(TicksProperty); }
            set { SetValue(TicksProperty, value); }
        }

        public float RawValue
        {
            get { return (float)GetValue(RawValueProperty); }
            set { SetValue(RawValueProperty, value); }
        }
        public float RawMinimum
        {
            get { return (float)GetValue(RawMinimumProperty); }
            set { SetValue(RawMinimumProperty, value); }
        }
        public float RawMaximum
        {
            get { return (float)GetValue(RawMaximumProperty); }
            set { SetValue(RawMaximumProperty, value); }
        }

        /// <summary>
        /// Forwards the event to the chooser so that its press, move and release handling also
        /// applies to the element these handlers are attached to.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _FloatChooser.EventMouseDown(e);
        }
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _FloatChooser.EventMouseUp(e);
        }
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            _FloatChooser.EventMouseMove(e);
        }
    }
}
