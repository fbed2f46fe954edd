/*
 * Edits a vector-valued property both as a list of labelled components and as one
 * semicolon-separated string, keeping the two views and the property in step. Component edits
 * reach OnValuesChanged, which calls UpdateValue to build a vector of the property's element type
 * and push it. String edits are parsed back into the components. Changes made by the source arrive
 * through UpdateFromSourceNotifier. The public flags guard against reentry: each path sets or
 * clears them around its writes so the update it triggers does not echo back into the path that
 * started it.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Interop;
using ICSharpCode.AvalonEdit;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Linq;

namespace HHTools
{
    /// <summary>
    /// Interaction logic for VectorEditor.xaml
    /// </summary>
    public partial class VectorEditor : ValueEditorBase, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName) 
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Holds the component list bound by the view; its change callback is how component edits
        /// reach the property.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register
            ("Values",
             typeof(List<Component>),
             typeof(VectorEditor),
             new PropertyMetadata(default(List<Component>),OnValuesChanged));

        /// <summary>
        /// Component labels repeat every four elements, so a five-element vector is labelled X, Y,
        /// Z, W, X.
        /// </summary>
        private static string[] ComponentsType = new [] {"X", "Y", "Z","W"};
        /// <summary>
        /// Set while UpdateValue pushes components; a source notification then updates the
        /// components in place instead of rewriting the string.
        /// </summary>
        public bool _UpdateSourceComponents = false;
        /// <summary>
        /// While true, the StringValue setter ignores writes and source notifications are skipped.
        /// </summary>
        public bool _UpdateSourceString = false;
        /// <summary>
        /// When false, OnValuesChanged does not push Values to the property; it is cleared while
        /// Values is filled from the source.
        /// </summary>
        public bool _UpdateSource = false;
        /// <summary>
        /// Cleared during UpdateValue so the notification raised by the property's own update is
        /// not fed back into the editor.
        /// </summary>
        public bool _UpdateValuesFromProperty = true;
       
        /// <summary>
        /// With no property, the extended panel is created with null and stays collapsed until the
        /// expander leaves the minimized state.
        /// </summary>
        public VectorEditor()
        {
            DataContext = this;
            InitializeComponent();
            Content = new VectorEditorExtended(this, null);
            this.Content.Visibility = Visibility.Collapsed;
            _Full.PanelContent = Content;
            this._Full.ToggleChanged += OnToggleChanged;
        }

        private List<Component> GetComponentsFromValue()
        {
            List<Component> components = new List<Component>();
            dynamic vect = Property.Value;
            int count = 0;
            foreach (var obj in vect)
            {
                Component comp = new Component();
                comp.Value = obj;
                comp.Label = ComponentsType[count++ % 4];
                components.Add(comp);
            }
            return components;
        }

        public VectorEditor(PropertyItem property) : base(property)
        {
            // Values is filled with _UpdateSource false so the initial assignment does not write
            // straight back to the property.
            _UpdateSource = false;
            Values = GetComponentsFromValue();
            _UpdateSource = true;
            _UpdateSourceString = false;
            DataContext = this;
            InitializeComponent();
            Content = new VectorEditorExtended(this, property);
            this.Content.Visibility = Visibility.Collapsed;
            _Full.PanelContent = Content;
            this._Full.ToggleChanged += OnToggleChanged;
            // OnDispose removes this handler again.
            property.UpdateFromSourceNotifier += UpdateFromSourceNotifier;
        }

        public override void OnDispose()
        {
            Property.UpdateFromSourceNotifier -= UpdateFromSourceNotifier;
        }

        bool UpdateFromSourceNotifier(object o)
        {
            if(_UpdateValuesFromProperty && !_UpdateSourceString)
            {
                // With _UpdateSource false, the Values reassignment done by the StringValue setter
                // does not push the same data back to the property.
                _UpdateSource = false;
                if (_UpdateSourceComponents)
                    UpdateComponentFromSourceString(ConvertVectorListToString(o),updateComponents:false);
                else
                {
                    StringValue = ConvertVectorListToString(o);
                    OnPropertyChanged("StringValue");
                }
                _UpdateSource = true;                
            }
            return true;
        }

        /// <summary>
        /// Joins the elements with "; ", so a vector 1, 2, 3 gives "1; 2; 3" and an empty vector
        /// gives an empty string.
        /// </summary>
        public static string ConvertVectorListToString(object o)
        {
            dynamic val = o;
            string str = "";
            bool isSet = false;
            foreach (var component in val)
            {
                if (isSet)
                    str += "; ";
                str += (string)Convert.ChangeType(component, typeof(string));
                isSet = true;
            }
            return str;
        }

        private void UpdateComponentFromSourceString(string value,bool updateComponents)
        {
            // Each part is converted to the type of the component's current value, and a part that
            // fails to convert leaves that component unchanged. With as many parts as components,
            // such as "1; 2; 3", the parts are assigned in order. A single part such as "0" is
            // applied to every component. Any other count changes nothing.
            List<string> split = new List<string>(value.Split(';'));
            // The copy holds the same Component objects, so edits also show through Values.
            // Because it is a new list, assigning it to Values counts as a change and raises
            // OnValuesChanged.
            List<Component> vals = new List<Component>(Values);
            if (split.Count == Values.Count)
            {
                int i = 0;
                foreach (var splitted in split)
                {
                    try
                    {
                        vals[i].Value = Convert.ChangeType(splitted.Trim(),
                                                           Values[i].Value.GetType());
                    }
                    catch { }
                    i++;
                }
            }
            else if (split.Count == 1)
            {
                string splitted = split[0];
                for (int i = 0; i < vals.Count;i++)
                {
                    try
                    {
                        vals[i].Value = Convert.ChangeType(splitted.Trim(),
                                   Values[i].Value.GetType());
                    }
                    catch { }
                }
            }
            if (updateComponents)
                Values = vals;
        }

        public string StringValue
        {
            get 
            {
                string str = "";
                bool isSet = false;
                foreach (var component in Values)
                {
                    if (isSet)
                        str += "; ";
                    str += (string)Convert.ChangeType(component.Value, str.GetType());
                    isSet = true;
                }
                return str; 
            }
            set
            {
                // The guard stops a refresh raised while the string is already being applied from
                // parsing it a second time.
                if (!_UpdateSourceString){
                    _UpdateSourceString = true;
                    UpdateComponentFromSourceString(value, updateComponents: true);
                    _UpdateSourceString = false;
                }
            }
        }

        void OnToggleChanged(object sender, EventArgs e)
        {
            if (_Full.CycleState == HHTools.HHExpander.EToggleCycleState.Minimized)
            {
                Content.Visibility = Visibility.Collapsed;
            }
            else
            {
                Content.Visibility = Visibility.Visible;
            }
        }

        public List<Component> Values
        {
            get { return (List<Component>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VectorEditor editor = d as VectorEditor;
            if(editor._UpdateSource)
                editor.UpdateValue(e.NewValue as List<Component>);
        }

        /// <summary>
        /// Compares the property's current elements with newValues by their string forms and
        /// returns true at the first difference. When all of them match, it rebuilds the display
        /// string and raises the StringValue change with _UpdateSourceString set. The setter then
        /// skips parsing, and only the bound text refreshes. newValues must not be longer than the
        /// property's vector.
        /// </summary>
        bool ValuesAreNotEqualsAndRefreshStringIFN(List<Component> newValues)
        {
            List<Component> current = GetComponentsFromValue();
            bool refreshString = false;
            string str = "";
            for(int i = 0 ; i < newValues.Count;i++)
            {
                string str1 = Convert.ChangeType(current[i].Value, typeof(string));
                string str2 = Convert.ChangeType(newValues[i].Value, typeof(string));
                if (str1 != str2)
                    return true;
                if (refreshString)
                    str += "; ";
                str += str2;
                refreshString = true;
            }
            _UpdateSourceString = true;
            StringValue = str;
            OnPropertyChanged("StringValue");
            _UpdateSourceString = false;
            return false;
        }

        public void UpdateValue(List<Component> newValue,bool forceUpdate = false)
        {
            if (ValuesAreNotEqualsAndRefreshStringIFN(newValue) || forceUpdate)
            {
                // Both flags stay set during the push so the source notification raised by
                // Property.UpdateValue does not rewrite the editor.
                _UpdateSourceComponents = true;
                _UpdateValuesFromProperty = false;
                try
                {
                    dynamic tmp = null;
                    dynamic vect = Property.Value;
                    // The new vector matches the property's element type for float, int and uint.
                    // For any other type tmp stays null, indexing it throws, and the catch marks
                    // the property invalid.
                    if (vect.GetType() == typeof(HHBaseObjectVector<float>))
                        tmp = new HHBaseObjectVector<float>(vect.Count);
                    else if (vect.GetType() == typeof(HHBaseObjectVector<int>))
                        tmp = new HHBaseObjectVector<int>(vect.Count);
                    else if (vect.GetType() == typeof(HHBaseObjectVector<uint>))
                        tmp = new HHBaseObjectVector<uint>(vect.Count);
                    
                    for (int i = 0; i < vect.Count; i++)
                    {
                        // Each edited value is converted to the type of the existing element at
                        // that index; a conversion failure also ends in the catch.
                        tmp[i] = Convert.ChangeType(Values[i].Value, vect[i].GetType());                        
                    }
                    
                    if (tmp != Property.Value || forceUpdate == true)
                        Property.UpdateValue(tmp);
                 }
                catch
                {
                    Property.InvalidValue = true;
                }
                // The string view is notified here only when the update did not come from a string
                // edit.
                if (!_UpdateSourceString)
                {
                    OnPropertyChanged("StringValue");
                }
                _UpdateValuesFromProperty = true;
                _UpdateSourceComponents = false;
            }
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the components; UpdateValue pushes them only when they differ from
            // the property.
            if (e.Key == Key.Return)
            {
                UpdateValue(Values);
            }
        }

        public override void FocusFirstElement()
        {
            Keyboard.Focus(_Full);
        }
        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving focus commits the components the same way Return does.
            UpdateValue(Values);
        }
        #endregion
    }

}
