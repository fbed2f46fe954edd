/*
 * Modal dialog that collects a name, a type and a transform filter for a new particle field.
 * Picking a suggestion copies its three values into the editing controls. The caller reads
 * FieldName, FieldType and TransformFilter after ShowDialog returns true. SuggestionItem is the
 * record used both for the suggestion entries and for handing the chosen values to a new
 * ParticleField.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace HHTools.Editors
{
    /// <summary>
    /// Interaction logic for ParticleEditor_NewField.xaml
    /// </summary>
    public partial class ParticleEditor_NewField : Window
    {
        public List<SuggestionItem> SuggestionItems { get; set; }

        public ParticleEditor_NewField(List<SuggestionItem> suggestionItems)
        {
            // Assigned before DataContext and InitializeComponent so the suggestion list binding
            // finds its items when the XAML is built.
            SuggestionItems = suggestionItems;
            DataContext = this;
            InitializeComponent();

            _SuggestionName.Items.Refresh();
            _SuggestionName.SelectedIndex = 0;
            // Set after the first suggestion is selected, so the name box starts as "Color" even
            // if a selection handler has already copied that suggestion's name.
            _FieldName.Text = "Color";
        }

        /// <summary>
        /// Focusing the box and selecting all its text means typing replaces the default name
        /// outright.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            _FieldName.Focus();
            _FieldName.SelectAll();
        }

        public string FieldName
        {
            get
            {
                return _FieldName.Text;
            }
        }

        /// <summary>
        /// Requires a selected type, since SelectedValue is dereferenced; TransformFilter below has
        /// the same requirement.
        /// </summary>
        public string FieldType
        {
            get
            {
                return _FieldType.SelectedValue.ToString();
            }
        }

        public string TransformFilter
        {
            get
            {
                return _TransformFilter.SelectedValue.ToString();
            }
        }

        /// <summary>
        /// A selection that is not a SuggestionItem, including a cleared selection, leaves the
        /// current name, type and filter untouched.
        /// </summary>
        void OnNameChanged(object sender, SelectionChangedEventArgs e)
        {
            SuggestionItem sg = _SuggestionName.SelectedItem as SuggestionItem;
            if (sg != null)
            {
                _FieldName.Text = sg.FieldName;
                _FieldType.SelectedValue = sg.FieldType;
                _TransformFilter.SelectedValue = sg.TransformFilter;
            }
        }

        /// <summary>
        /// On a modal window, setting DialogResult closes it, and ShowDialog then returns false.
        /// </summary>
        void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }

    public class SuggestionItem : DependencyObject
    {
        public string FieldName
        {
            get;
            set;
        }
        public string FieldType
        {
            get;
            set;
        }
        public string TransformFilter
        {
            get;
            set;
        }

        /// <summary>
        /// Maps the filter name to an icon resource key through its position in
        /// TransformFilterList; for example "rotate" gives "Field_TransformFilter_2".
        /// </summary>
        public string TransformFilterString
        {
            get
            {
                return TransformFilterList.Icon(TransformFilter);
            }
        }

        public SuggestionItem(string name, string type, string trFilter)
        {
            FieldName = name;
            FieldType = type;
            TransformFilter = trFilter;
        }
    }

}
