using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace HHTools
{
    /// <summary>
    /// One component of a vector in a VectorEditor ("X" and its value). Value holds the number,
    /// or the text typed for it until the editor converts it.
    /// </summary>
    public class Component : INotifyPropertyChanged
    {
        dynamic _Value;

        public string Label { get; set; }

        public dynamic Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The per-component panel of a VectorEditor: one labelled text box per component. A
    /// component typed here writes the whole vector through the editor; refreshes coming from the
    /// source or from the editor's own text (_UpdateSource off, _UpdateSourceString on) do not.
    /// </summary>
    public class VectorEditorExtended : StackPanel
    {
        public VectorEditorExtended(VectorEditor editor, PropertyItem property)
        {
            if (editor.Values == null)
                return;
            foreach (Component component in editor.Values)
            {
                DockPanel row = new DockPanel();
                TextBlock label = new TextBlock { Text = component.Label, Width = 16 };
                HHTextBox box = new HHTextBox { IsNumeric = true };
                box.SetBinding(TextBox.TextProperty, new Binding("Value") { Source = component });
                row.Children.Add(label);
                row.Children.Add(box);
                Children.Add(row);
                component.PropertyChanged += (s, e) =>
                {
                    if (editor._UpdateSource && !editor._UpdateSourceString)
                        editor.UpdateValue(editor.Values);
                };
            }
        }
    }
}
