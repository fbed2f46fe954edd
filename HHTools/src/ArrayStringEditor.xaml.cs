/*
 * Edits a property whose value is a vector of strings by mirroring it as a list of ArrayElement
 * wrappers held in the Values dependency property. UpdateFromProperty builds that list from
 * Property.Value. Later replacements of Values flow through OnValuesChanged into UpdateValue,
 * which rebuilds a vector and hands it to the property. New entries come from the inline text box,
 * a name dialog, or a resource picker when the attributes are a resource path type, and all of
 * them go through OnAdd.
 */
using HHTools.Controls;
using HHTools.File;
using HHTools.Resources;
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for ArrayStringEditor.xaml
    /// </summary>
    public partial class ArrayStringEditor : ValueEditorBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Read by OnValuesChanged; it is false only while UpdateFromProperty replaces Values, so
        /// reloading from the property does not write a fresh vector back to it.
        /// </summary>
        private bool _NotifyChangesToProperty;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public DelegateCommand<string> AddCommand { get; set; }
        public DelegateCommand SelectResourceCommand { get; set; }
        /// <summary>
        /// Recomputed on every read from the property's attributes; ResourceEditorVisibility below
        /// is its exact inverse.
        /// </summary>
        public Visibility SimpleTextVisibility
        {
            get {
                if (IsResourcePath())
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
        public Visibility ResourceEditorVisibility
        {
            get {
                if (!IsResourcePath())
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }
        public string NewEntryValue { get; set; }
		/// <summary>
		/// Any non-empty NewEntryValue is appended as a new element at once, and the entry box is
		/// then emptied.
		/// </summary>
		private void OnNewEntryTextChanged(object o)
        {
            if (!string.IsNullOrEmpty(NewEntryValue))
            {
                OnAdd(NewEntryValue);
                // Clear new entry
                _NewEntry.Text = "";
            }
        }

        /// <summary>
        /// No property is bound here, so AddCommand, SelectResourceCommand and Values stay unset.
        /// </summary>
        public ArrayStringEditor()
        {
            DataContext = this;
            InitializeComponent();
            _NewEntry.OnTextChanged = new DelegateCommand(OnNewEntryTextChanged);
        }

        /// <summary>
        /// Commands and the Values list are prepared before InitializeComponent builds the XAML.
        /// Subscribing to UpdateFromSourceNotifier reloads the list whenever the property reports a
        /// new source value.
        /// </summary>
        public ArrayStringEditor(PropertyItem property)
            : base(property)
        {
            this.AddCommand = new DelegateCommand<string>(this.OnAdd);
            this.SelectResourceCommand = new DelegateCommand(this.OnSelectResource);

            this.UpdateFromProperty();
            DataContext = this;
            InitializeComponent();
            _NewEntry.OnTextChanged = new DelegateCommand(OnNewEntryTextChanged);

            this.Property.UpdateFromSourceNotifier += OnUpdateFromSource;
        }

        /// <summary>
        /// Ignores newValue, rereads Property.Value, and always returns true.
        /// </summary>
        bool OnUpdateFromSource(object newValue)
        {
            UpdateFromProperty();
            return true;
        }

        void UpdateFromProperty()
        {
            _NotifyChangesToProperty = false;
            List<ArrayElement> list = new List<ArrayElement>();
            // Expects a string vector; for any other value type the cast gives null, and
            // enumerating null throws NullReferenceException.
            HHBaseObjectVector<string> values = Property.Value as HHBaseObjectVector<string>;
            foreach(string stringValue in values)
                list.Add(new ArrayElement(this, stringValue));
            Values = list;
            _NotifyChangesToProperty = true;
        }

        /// <summary>
        /// Return pushes the sender's Text binding to its source immediately and marks the key
        /// handled. The sender must be a FrameworkElement with a Text binding.
        /// </summary>
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                FrameworkElement f = sender as FrameworkElement;
                System.Windows.Data.BindingExpression be = f.GetBindingExpression(TextBox.TextProperty);
                be.UpdateSource();
            }
        }

        void OnLostFocus(object sender, RoutedEventArgs e)
        {
        }

        public override void FocusFirstElement()
        {
            Keyboard.Focus(_List);
        }

        /// <summary>
        /// Appends to the existing vector object in place and passes that same instance to
        /// UpdateValue. It then raises Value on the property and refreshes the list items; Values
        /// itself is not rebuilt.
        /// </summary>
        void OnAdd(string item)
        {
            HHBaseObjectVector<string> objVector = Property.Value as HHBaseObjectVector<string>;
            objVector.Add(item);
            Property.UpdateValue(objVector);
            Property.OnPropertyChanged("Value");
            _List.Items.Refresh();
        }

        public bool IsResourcePath()
        {
            return Property.Attributes is EResourcePathType;
        }

        /// <summary>
        /// Opens the resource picker filtered by the path type in Attributes; cancelling gives an
        /// empty string. The cast throws unless IsResourcePath is true.
        /// </summary>
        public string GetResourcePath()
        {
            EResourcePathType type = (EResourcePathType)Property.Attributes;
            string path = HHFileDialog.SelectResource(null, "", null, type);
            if (!string.IsNullOrEmpty(path))
                return path;
            return "";
        }
        private void OnPaste(object sender, RoutedEventArgs e)
        {
        }

        private void OnDragOver(object sender, System.Windows.DragEventArgs e)
        {
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
        }


        void HandleMouseMove(object sender, RoutedEventArgs e)
        {
        }


        void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        public List<ArrayElement> Values
        {
            get { return (List<ArrayElement>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        /// <summary>
        /// Owner type passed to DependencyProperty.Register below.
        /// </summary>
        static Type thisType = typeof(ArrayStringEditor);

        // Using a DependencyProperty as the backing store for Values.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            "Values",
            typeof(List<ArrayElement>),
            thisType,
            new PropertyMetadata(null, OnValuesChanged));

        /// <summary>
        /// Runs only when the Values reference is replaced, not when the list's contents change.
        /// </summary>
        static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ArrayStringEditor editor = d as ArrayStringEditor;
            if (editor._NotifyChangesToProperty)
                editor.UpdateValue(e.NewValue as List<ArrayElement>);
        }

        /// <summary>
        /// Builds a fresh vector in element order, so elements "a","b" give a vector "a","b". Any
        /// exception, including one from a null list, is swallowed.
        /// </summary>
        public void UpdateValue(List<ArrayElement> newValue)
        {
            try
            {
                HHBaseObjectVector<string> newValues = new HHBaseObjectVector<string>();
                for (int i = 0; i < newValue.Count; i++)
                    newValues.Add(newValue[i].Value);

                Property.UpdateValue(newValues);
            }
            catch
            {
            }
        }
        
        void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// An empty result from a cancelled picker adds nothing.
        /// </summary>
        void OnSelectResource()
        {
            string resource = GetResourcePath();
            if (!string.IsNullOrEmpty(resource))
                OnAdd(resource);
        }

        /// <summary>
        /// Resource-path properties use the file picker and others prompt for a name. A cancelled
        /// dialog leaves newVal null, so nothing is added.
        /// </summary>
        void OnAddString(object sender, RoutedEventArgs e)
        {
            string newVal = null;
            if (IsResourcePath())
            {
                newVal = GetResourcePath();
            }
            else
            {
                NewNameDialog newNameDialog = new NewNameDialog("Add new string");
                newNameDialog.ShowDialog();
                if (!newNameDialog.IsCanceled)
                    newVal = newNameDialog.NewName;
            }
            if(!string.IsNullOrEmpty(newVal))
                OnAdd(newVal);
        }

        void OnDeleteItem(object sender, RoutedEventArgs e)
        {
        }
	}
}
