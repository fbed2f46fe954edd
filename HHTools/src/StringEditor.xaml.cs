using HHTools.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace HHTools
{
    public partial class StringEditor : ValueEditorBase
    {
        public StringEditor()
        {
            DataContext = this;
            InitializeComponent();
        }

        public StringEditor(PropertyItem property, bool isNumeric) : base(property)
        {
            DataContext = this;
            InitializeComponent();

            // IsNumeric is set only on this constructor path, so the parameterless one leaves the
            // text box's default.
            _TextEditor.IsNumeric = isNumeric;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The binding is set to Explicit, so the source receives the typed text only here and
            // never on each keystroke or on focus loss.
            if (e.Key == Key.Return)
            {
                // The key is marked as handled so that Return is not also processed by parent
                // elements.
                e.Handled = true;

                // Binding update on return
                //   Note: Updating can also be done on each keypress, but can slow down...
                //         And the validation rules arn't working right... (the old value is sent in instead of e.Changed)
                BindingExpression exp = _TextEditor.GetBindingExpression(TextBox.TextProperty);
                exp.UpdateSource();
            }
        }

        public override void FocusFirstElement()
        {
            Keyboard.Focus(_TextEditor);
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;  // stops propagation if this is a fraction editor
        }
    }
}
