/*
 * Edits a float-vector colour property through a drop-down colour picker in an expander header,
 * with an extended colour panel shown while the expander is not minimized. Picker changes are
 * written into Property.Value, text typed into StringValue is parsed into a new vector for both
 * the property and the picker, and source updates arrive through OnUpdateFromSource to refresh the
 * text and the picker. _UpdateSourceString is raised during a text edit so the other paths stay
 * quiet and do not write the value back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace HHTools
{
    using HHTools.Editors;
    using HHTools.Utils;
    using HHActions;

    /// <summary>
    /// Interaction logic for ColorEditor.xaml
    /// </summary>
    public partial class ColorEditor : ValueEditorBase, INotifyPropertyChanged
    {
        #region Integration
        
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // Notifications are suppressed while the StringValue setter runs, so a text edit
            // raises no change events for itself.
            if (!_UpdateSourceString && this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public DropDownColorPicker _CPicker;

        /// <summary>
        /// Set for the duration of the StringValue setter and checked by every path that notifies
        /// or writes the value back.
        /// </summary>
        public bool _UpdateSourceString;

        public bool _UpdateSource;

        #endregion

        #region Construction

        public ColorEditor() 
        {
            this.DataContext = this;
            this._CPicker = new Editors.DropDownColorPicker( this );
            InitializeComponent();
            // The extended panel becomes the expander body and stays collapsed until
            // OnToggleChanged shows it.
            Content = new ColorEditorExtended(this, null);
            Content.Visibility = System.Windows.Visibility.Collapsed;
            _Full.PanelContent = Content;

            DockPanel headerPanel = _Full.HeaderContent as DockPanel;
            headerPanel.Children.Insert(0, _CPicker);
            DockPanel.SetDock(_CPicker, Dock.Left);

            _Full.ToggleChanged += OnToggleChanged;
            ColorPicker.ValueChangedHandler += OnPropertyChanged;
			Property.UpdateFromSourceNotifier += OnUpdateFromSource;
        }
		
		public void Dispose()
		{
			Property.UpdateFromSourceNotifier -= OnUpdateFromSource;
		}
		
		/// <summary>
		/// Outside a text edit, it announces a new StringValue and rebuilds the picker colour from
		/// the new vector; it returns true either way.
		/// </summary>
		bool OnUpdateFromSource(object newValue)
		{
			if(!_UpdateSourceString)
			{
				if(this.PropertyChanged != null)
					this.PropertyChanged(this,new PropertyChangedEventArgs("StringValue"));
				
				_CPicker.Value = new FColor(newValue as HHBaseObjectVector<float>);
			}
			return true;
		}
		
        public ColorEditor(PropertyItem property) : base(property)
        {
            this._CPicker = new Editors.DropDownColorPicker( this );
            this._UpdateSource = false;
            // The component count comes from the property value, e.g. 4 for a four-float vector,
            // which makes the extended panel show alpha.
            Dimension = ((dynamic)property.Value).Count;
            ColorPicker.Value = new FColor((dynamic)property.Value);
            this._UpdateSource = true;
			_UpdateSourceString = false;
			
            this.DataContext = this;
            InitializeComponent();

            DockPanel headerPanel = _Full.HeaderContent as DockPanel;
            headerPanel.Children.Insert(0, _CPicker);
            DockPanel.SetDock(_CPicker, Dock.Left);

            Content = new ColorEditorExtended(this, property);
            Content.Visibility = System.Windows.Visibility.Collapsed;
            _Full.PanelContent = Content;

            _Full.ToggleChanged += OnToggleChanged;
            ColorPicker.ValueChangedHandler += OnPropertyChanged;
			Property.UpdateFromSourceNotifier += OnUpdateFromSource;
        }
        
        #endregion
        
        #region Properties

        HHBaseObjectVector<float> Values
        {
            get
            {
                return Property.Value as HHBaseObjectVector<float>;
            }
        }

        /// <summary>
        /// Sets the property from the picker's components when != finds a difference, then
        /// refreshes StringValue unless a text edit is running.
        /// </summary>
        public void ValidateColor()
        {
            if(Property.Value != _CPicker.Value.List())
            {
                Property.Value = new HHBaseObjectVector<float>(_CPicker.Value.List());
            }

			if(!_UpdateSourceString)
				this.OnPropertyChanged("StringValue");
        }

		public string StringValue
        {
            get
            {
                string output = "";
                bool first = false;
                // first turns true after the first element, so components are joined by "; ": {1,
                // 0.5, 0} gives "1; 0.5; 0".
                foreach(float v in Values)
                {
                    float vv = v;
                    if(first)
                        output += "; ";
                    output += Convert.ChangeType(vv, output.GetType());
                    first = true;
                }
                return output;
            }
            set
            {
				_UpdateSourceString = true;
				try
				{

					// The text is split on ';', and either one part per component or a single part
					// is accepted; any other count, e.g. three parts for four components, changes
					// nothing.
					List<string> values = new List<string>(value.Split(';'));
					HHBaseObjectVector<float> newValue = new HHBaseObjectVector<float>(Values.Count);


					if (values.Count == Values.Count)
					{
						int i = 0;
						foreach (string intValue in values)
						{
							// A part that does not parse throws out of the setter; the finally
							// block still clears the flag.
							newValue[i] = (float)Convert.ChangeType(intValue, Values[i].GetType());
							i++;
						}
					}
					else if (values.Count == 1)
					{
						// One trimmed value fills every component: "0.5" on four components gives
						// {0.5, 0.5, 0.5, 0.5}.
						string v = values[0];
						for (int i = 0; i < Values.Count; ++i)
						{
							newValue[i] = (float)Convert.ChangeType(v.Trim(), Values[i].GetType());
						}
					}
					else
					{
						return;
					}

					if (newValue != Property.Value)
					{
						// The property receives a vector built from newValue and the picker is
						// rebuilt from the property; with the flag set, the picker's change path
						// does not write back.
						Property.Value = new HHBaseObjectVector<float>(newValue);
						ColorPicker.Value = new FColor((dynamic)Property.Value);
					}
				}
				finally
				{
					_UpdateSourceString = false;
				}
            }
        }

        public ColorPicker ColorPicker
        {
            get
            {
				return _CPicker;
            }
        }

        public int Dimension
        {
            get
            {
                return _CPicker.Dimension;
            }
            set
            {
				_CPicker.Dimension = value;
            }
        }

        #endregion
        
        #region Event Handlers
        
        void OnToggleChanged(object sender, EventArgs e)
        {
            // The panel is hidden only in the Minimized state; every other cycle state shows it.
            if(_Full.CycleState == HHExpander.EToggleCycleState.Minimized)
            {
                Content.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                Content.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Outside a text edit, writes the picker's component list into the property between
        /// BeginDiscardActions and EndDiscardActions, skipping the write when != finds no change.
        /// </summary>
        void OnPropertyChanged(object sender, EventArgs e)
        {
            if ( !_UpdateSourceString )
            {
                ActionManager.BeginDiscardActions();

                if(Property.Value != ColorPicker.Value.List())
                    Property.Value = ColorPicker.Value.List();

                ActionManager.EndDiscardActions();
            }
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
        }

        public override void FocusFirstElement()
        {
            Keyboard.Focus(_Full);
        }

        void OnLostFocus(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }
}
