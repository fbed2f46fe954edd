/*
 * A dialog whose XAML binds to the ColorPicker held in _ColorPicker: a new one, a new one with
 * EnableHDR set, or one passed in by the caller. OK and Cancel set DialogResult. Pressing Return
 * in the hex box, or leaving it, runs ValidateColor. ValidateColor pushes the box's text into its
 * binding source. It then copies the picker's ColorBrush bytes back into the picker's FColor Value
 * as floats from 0 to 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ColorPickerDialog.xaml
    /// </summary>
    public partial class ColorPickerDialog : Window
    {

        public ColorPicker _ColorPicker = new ColorPicker();
        public ColorPickerDialog()
        {
            DataContext = _ColorPicker;
            InitializeComponent();
        }
        public ColorPickerDialog(bool enableHDR)
        {
            DataContext = _ColorPicker;
            _ColorPicker.EnableHDR = enableHDR;
            InitializeComponent();
        }
        /// <summary>
        /// The dialog edits the supplied picker itself, so ValidateColor reads and writes it too.
        /// </summary>
        public ColorPickerDialog(ColorPicker cp)
        {
            DataContext = _ColorPicker = cp;
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // When the dialog was opened with ShowDialog, setting DialogResult also closes it.
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnHexPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled keeps Return from reaching other handlers.
                // Keyboard.ClearFocus then leaves no element focused once the value is committed.
                e.Handled = true;
                ValidateColor();
                Keyboard.ClearFocus();
            }
        }

        private void ValidateColor()
        {
            // _HexColor comes from the XAML. The type test makes the binding work run only when
            // that element is a TextBox.
            object o = _HexColor as System.Windows.UIElement;
            if (o != null && o is System.Windows.Controls.TextBox)
            {
                
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                BindingExpression bExpression = (o as System.Windows.Controls.TextBox).GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                // UpdateSource writes the box's current text into the bound property now, so
                // ColorBrush below reflects what was typed.
                bExpression.UpdateSource(); // Update the binding source

                (o as UIElement).MoveFocus(tRequest); // Move the selection
            }

            // Each byte channel is divided by 255; for example, R = 255 gives 1.0 and R = 128
            // gives about 0.502.
            SolidColorBrush scb = _ColorPicker.ColorBrush;
            float r = scb.Color.R / 255.0f; float g = scb.Color.G / 255.0f; float b = scb.Color.B / 255.0f; float a = scb.Color.A / 255.0f;

            // Value is read, its four channels replaced, and assigned back so the picker's Value
            // setter runs.
            FColor c = _ColorPicker.Value;
            c.A = a;
            c.R = r;
            c.G = g;
            c.B = b;
            _ColorPicker.Value = c;
        }

        private void OnHexLostFocus(object sender, RoutedEventArgs e)
        {
                ValidateColor();
        }
    }
}
