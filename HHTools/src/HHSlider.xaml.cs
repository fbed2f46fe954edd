/*
 * Implements a bipolar slider whose thumb grows from the center of the container toward the mouse,
 * mapping a pixel position to a float value around InitialValue. Mouse down captures the mouse and
 * mouse moves with the left button held write the cursor coordinate into ThumbOffset. The
 * ThumbOffset setter turns that position into a value, invokes ValueChanged with the old and new
 * values, stores CurrentValue and raises property notifications. The control is its own
 * DataContext, so ThumbOffset and ThumbWidth notifications feed bindings against its own
 * properties. SetValues resets the center point and range and recenters the thumb.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for HHSlider.xaml
    /// </summary>
    public partial class HHSlider : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Guard that stops the ThumbOffset notification from being raised again if a binding
        /// writes ThumbOffset back while that notification is running.
        /// </summary>
        bool update_Slider;

        /// <summary>
        /// Last pixel position written to ThumbOffset; ThumbWidth is derived from it rather than
        /// from CurrentValue.
        /// </summary>
        float _ThumbOffset;

        public void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public float RangeValue { get; set; }

        public float InitialValue { get; set; }

        public float CurrentValue { get; set; }

        public RoutedPropertyChangedEventHandler<float> ValueChanged { get; set; }

        /// <summary>
        /// Usable track width: the container's actual width minus 4 pixels, floored at 0 so a
        /// collapsed container gives 0 rather than a negative width.
        /// </summary>
        float ContainerWidth
        {
            get
            {
                return (float)(Math.Max((float)(_Container.ActualWidth - 4), 0));
            }
        }

        /// <summary>
        /// Half the track, i.e. the pixel position of the center that maps to InitialValue.
        /// </summary>
        float ContainerWidthDiv2
        {
            get
            {
                return (float)ContainerWidth * 0.5f;
            }
        }

        public float ThumbOffset
        {
            get
            {
                float diff = (float)(CurrentValue - InitialValue);
                float value;
                value = diff / RangeValue * ContainerWidthDiv2;

                if (value > 0)
                {
                    value = ContainerWidthDiv2;
                }
                else
                {
                    value += ContainerWidthDiv2;
                }

                if (value < 0)
                {
                    value = 0;
                }

                return value;
            }
            // Maps a pixel position to a value: the distance from the center, as a fraction of
            // half the track, times RangeValue, plus InitialValue. Example: ActualWidth 204 gives
            // half 100, so a mouse at 150 gives 50 / 100 * 1 + 0 = 0.5 with the default range and
            // initial value.
            set
            {
                _ThumbOffset = value;

                float diff = (float)(value - ContainerWidthDiv2);
                float choice;
                // A zero half width gives an offset of 0 instead of dividing by zero, so the value
                // becomes InitialValue.
                choice = ContainerWidthDiv2 > 0 ? diff / ContainerWidthDiv2 * RangeValue : 0;

                choice += InitialValue;
                ValueChanged(this, new RoutedPropertyChangedEventArgs<float>(CurrentValue, choice));

                CurrentValue = choice;

                OnPropertyChanged("ThumbWidth");
                if (!update_Slider)
                {
                    update_Slider = true;
                    OnPropertyChanged("ThumbOffset");
                    update_Slider = false;
                }
            }
        }

        /// <summary>
        /// Distance of the thumb from the center, capped at half the track; with half 100 and
        /// offset 150 this is 50, and offsets of 250 or -20 are capped at 100.
        /// </summary>
        public float ThumbWidth
        {
            get
            {
                float result;
                result = (float)(Math.Abs(_ThumbOffset - ContainerWidthDiv2));

                if (result >= ContainerWidthDiv2)
                {
                    result = (float)ContainerWidthDiv2;
                }

                return result;
            }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(HHSlider),
            new UIPropertyMetadata(Orientation.Horizontal));

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mpos = e.GetPosition(this);
                if (Orientation == Orientation.Vertical)
                {
                    ThumbOffset = (float)mpos.Y;
                }
                else
                {
                    ThumbOffset = (float)mpos.X;
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mpos = e.GetPosition(this);

                if (Orientation == Orientation.Vertical)
                {
                    ThumbOffset = (float)mpos.Y;
                }
                else
                {
                    ThumbOffset = (float)mpos.X;
                }
            }
            // Capturing the mouse keeps move events arriving while the button is held outside the
            // control; OnMouseUp releases the capture.
            Mouse.Capture(this);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            base.OnMouseUp(e);
        }

        public HHSlider()
        {
            // The control binds to itself, so the property notifications it raises reach its own
            // XAML bindings.
            DataContext = this;

            // Range 1 and value 0 are set before InitializeComponent so the first binding reads
            // see usable numbers.
            RangeValue = 1;
            InitialValue = CurrentValue = 0;

            InitializeComponent();
        }

        /// <summary>
        /// Sets the center value and range, then places the thumb at the center; there the setter
        /// computes a value equal to InitialValue, so ValueChanged reports the same old and new
        /// value.
        /// </summary>
        public void SetValues(float value, float range)
        {
            InitialValue = value;
            CurrentValue = value;
            RangeValue = range;
            ThumbOffset = ContainerWidthDiv2;

            OnPropertyChanged("ThumbOffset");
            OnPropertyChanged("ThumbWidth");
        }

    }
}
