/*
 * Provides a color picker that, on click, opens a modal ColorPickerDialog bound to itself and then
 * hands the outcome back to its ColorEditor through ValidateColor.
 */
using System.Windows;
using System.Windows.Controls;
using HHTools.Editors;

namespace HHTools.Editors
{
    public partial class DropDownColorPicker : ColorPicker
    {
        FColor m_OldColor;
        ColorEditor m_ColorEditor;

        public DropDownColorPicker(ColorEditor ed)
        {
            m_ColorEditor = ed;
            this.DataContext = this;
            InitializeComponent();
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            bool? result = false;
            // The current color is saved so that cancelling the dialog can restore it.
            m_OldColor = this.Value;
            ColorPickerDialog dlg = new ColorPickerDialog(this);
            HHActions.ActionManager.BeginDiscardActions();
            result = dlg.ShowDialog();
            // Value is read inside the discard span and assigned again after EndDiscardActions, so
            // the final change is made outside that span.
            FColor newValue = this.Value;
            HHActions.ActionManager.EndDiscardActions();
            // Resend events in case of color CURVE !
            if (result == true)
            {
                Value = newValue;
            }
            else
            {
                Value = m_OldColor;
                m_ColorEditor.ValidateColor();
            }

            m_ColorEditor.ValidateColor();
        }
    }
}
