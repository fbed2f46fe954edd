/*
 * Provides a numeric editor that pairs a slider chooser with a text box, exposing Minimum, Maximum
 * and Value as dependency properties linked to the chooser. SetMinMax sets the allowed range: when
 * clamping is on, the min and max change callbacks pull values back inside it and the slider is
 * shown. A left-button press and release bracket one edit with ActionManager's discard calls, and
 * the release re-applies Value and passes the press-time value to the validate handler. Through
 * IControlledValueUpdater, an input device picked from a menu can drive the value with a
 * normalised amount.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HHActions;
using System.Windows.Input;
using System.ComponentModel;
using HHTools.InputDevices;
using HHTools.Editors;
using HHTools.Utils;
using System.Threading;

namespace HHTools
{
	public partial class SliderValueControl : Grid, IControlledValueUpdater
	{
        /// <summary>
        /// These limits are enforced only while IsClamped is true, and only by the Minimum and
        /// Maximum change callbacks; Value itself is never clamped here.
        /// </summary>
        float MinClamp = 0.0f;
        float MaxClamp = 100.0f;
        bool IsClamped = false;
        bool IsInteger = false;

        private static Type thisType = typeof(SliderValueControl);

        /// <summary>
        /// When clamped, a new minimum below MinClamp is reset to MinClamp. That reset re-enters
        /// this callback, which then accepts it. Only the lower bound is checked.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(float), thisType, new PropertyMetadata(0.0f, OnMinimumChanged));
        static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderValueControl c = d as SliderValueControl;
            if (c.IsClamped)
            {
                float val = (float)e.NewValue;
                if (val < c.MinClamp)
                {
                    c.SetValue(MinimumProperty, c.MinClamp);
                }
            }
        }

        /// <summary>
        /// This is the mirror of the minimum callback: when clamped, a maximum above MaxClamp is
        /// reset to MaxClamp.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(float), thisType, new PropertyMetadata(100.0f, OnMaximumChanged));
        static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SliderValueControl c = d as SliderValueControl;
            if (c.IsClamped)
            {
                float val = (float)e.NewValue;
                if (val > c.MaxClamp)
                {
                    c.SetValue(MaximumProperty, c.MaxClamp);
                }
            }
        }

        /// <summary>
        /// Hidden by default; SetMinMax makes it visible only for clamped controls.
        /// </summary>
        public static readonly DependencyProperty IsSliderVisibleProperty =  DependencyProperty.Register("IsSliderVisible", typeof(Visibility), thisType, new PropertyMetadata(Visibility.Hidden));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(float), thisType, new PropertyMetadata(0.0f, OnValueChanged));
        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public System.EventHandler ValueChangedHandler {set; get;}
        public System.EventHandler MouseUpHandler { set; get; }
        public System.EventHandler MouseDownHandler { set; get; }
        public ValidateHandler ValidateValueHandler { set; get; }

        public SliderValueControl()
        {
            InitializeComponent();

            IsClamped = false;
            MinClamp = 0.0f;
            MaxClamp = 100.0f;

            // These link the chooser's range and value to this control's properties of the same
            // names.
            Tools.CreateBinding(_Slider.Chooser, FloatChooser.MinimumProperty, this, "Minimum");
            Tools.CreateBinding(_Slider.Chooser, FloatChooser.MaximumProperty, this, "Maximum");
            Tools.CreateBinding(_Slider.Chooser, FloatChooser.ValueProperty, this, "Value");

            _Slider.Chooser.EventSliderChanged = OnEventSliderChanged;
        }

        public void SetMinMax(float min, float max, bool isClamped, bool isInteger)
        {
            MinClamp = min;
            MaxClamp = max;
            IsClamped = isClamped;
            // Maximum is assigned before Minimum, and each callback then clamps only when
            // isClamped is true. For example, SetMinMax(0, 1, true, false) restricts the range to
            // 0..1 and shows the slider.
            IsSliderVisible = IsClamped ? Visibility.Visible : Visibility.Hidden;

            // clamp min and max values, in case they're out of range
            // yes, this fires off the property changed handler which will clamp the value, but only if the control is clamped. so free floating controls will never clamp.
            Maximum = MaxClamp;
            Minimum = MinClamp;

            IsInteger = isInteger;
            _Slider._FloatChooser.IsInteger = IsInteger;
        }

        public float Minimum
        {
            get { return (float)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public float Maximum
        {
            get { return (float)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public Visibility IsSliderVisible
        {
            get { return (Visibility)GetValue(IsSliderVisibleProperty); }
            set { SetValue(IsSliderVisibleProperty, value); }
        }

        public float Value
        {
            get { return (float)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Passes the chooser's slider change on to ValueChangedHandler, with this control as the
        /// sender and empty arguments.
        /// </summary>
        void OnEventSliderChanged(object o, System.EventArgs e)
        {
            if (ValueChangedHandler != null)
            {
                ValueChangedHandler(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Write-only. Vertical docks the slider at the bottom; horizontal docks it on the left and
        /// also fixes the text box width at 80.
        /// </summary>
        public bool IsVertical
        {
            set
            {
                if (value)
                {
                    DockPanel.SetDock(_Slider, Dock.Bottom);
                }
                else
                {
                    DockPanel.SetDock(_Slider, Dock.Left);
                    _TxtValue.Width = 80.0;
                }
            }
        }

        // called from inheriting classes for common functionality, such as [Enter] key will get rid of the keyboard focus on the textbox
        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Execute || e.Key == Key.Return)
            {
                _Slider.Focus();
            }
        }

        void OnBindInput(object sender, RoutedEventArgs e)
        {
            MenuItem m = sender as MenuItem;
            // The clicked menu item's header text is the input name. An empty name or "None"
            // unregisters this control from the input controller.
            string name = m.Header.ToString();
            if (name == null || name.Length == 0 || name == "None")
            {
                Editor.InputController_ValueUpdater.UnregisterComponent(this);
            }
            else
            {
                Editor.InputController_ValueUpdater.RegisterComponent(this, name);
            }
        }

        /// <summary>
        /// Maps a normalised amount linearly into the range: with Minimum 10 and Maximum 20, an
        /// input of 0.25 gives 12.5. Inputs outside 0..1 are not clamped, so they land outside the
        /// range.
        /// </summary>
        public void UpdateValue(float value)
        {
            float range = Maximum - Minimum;
            Value = (float)Minimum + (range * value);
        }

        public float OldValue = 0.0f; // value before editing a slider
        public float ValueOnMouseDown = 0.0f;
        public bool IsMouseDown = false;
        /// <summary>
        /// Incremented on each mouse down and decremented on each mouse up, so IsUpdating is true
        /// while a press is in progress.
        /// </summary>
        int _UpdatingSlider = 0;

        void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            IsMouseDown = false;

            if (e.ChangedButton == MouseButton.Left)
            {
                // done pressing the left button, end this bulch of editing
                ActionManager.EndDiscardActions();
            }

            // call validate, so FIXED values can update the previously recorded action (ie: set IsFixed to true)
            float val = this.Value;
            // The chooser's m_UpdatingSlider flag is held true while Value is reassigned its own
            // current value. The press counter is lowered before the flag is cleared.
            _Slider.Chooser.m_UpdatingSlider = true;
            Value = val;
            Interlocked.Decrement(ref _UpdatingSlider);
            _Slider.Chooser.m_UpdatingSlider = false;

            if (ValidateValueHandler != null)
            {
                // The handler receives the value from the start of the last left-button press, not
                // OldValue.
                ValidateValueHandler(ValueOnMouseDown);
            }
        }

        public bool IsUpdating()
        {
            return _UpdatingSlider > 0;
        }

        void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Interlocked.Increment(ref _UpdatingSlider);
            if (ValidateValueHandler != null)
            {
                // OldValue is recorded on every press, but only if a validate handler exists.
                // OnValidate later passes it on.
                OldValue = Value;
            }

            // Only the first left press while the button is not already down opens the discard
            // bracket and records ValueOnMouseDown, so repeated presses do not restart it.
            if ((!IsMouseDown) && (e.ChangedButton == MouseButton.Left))
            {
                ActionManager.BeginDiscardActions();
                ValueOnMouseDown = Value;
            }

            IsMouseDown = true;
        }

        void OnValidate(object sender, EventArgs e)
        {
            if (ValidateValueHandler != null)
            {
                ValidateValueHandler(OldValue);
            }
        }
	}

    /// <summary>
    /// Holds the dimension, range, clamp flag and integer flag for one slider setting; the integer
    /// flag defaults to false.
    /// </summary>
    public class SliderValueControlAttributes
    {
        public SliderValueControlAttributes(int dimension, float min, float max, bool isClamped, bool isIntegerType = false)
        {
            IsClamped = isClamped;
            Dimension = dimension;
            Minimum = min;
            Maximum = max;
            IsIntegerType = isIntegerType;
        }

        public bool IsClamped { set; get; }
        public int Dimension { set; get;}
        public float Minimum { set; get; }
        public float Maximum { set; get; }
        public bool IsIntegerType { set; get; }
    }
}
