/*
 * A WPF-bindable property row that holds one value, its type and display data, and links to a
 * runtime-typed reference field. Edits made through bindings land in Value, and OnValueChanged
 * passes them to UpdateValue. UpdateValue converts the value to PropertyType, hands it to Setter
 * and sets InvalidValue when that fails. Pushes from the source go through UpdateFromSource, which
 * turns off _NotifyValueUpdate so the new value is not sent back into Setter. UpdateVisibility
 * turns a field visibility state into ReadOnly, Visible and Conflicted, and Visible in turn drives
 * the WPF Visibility property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;

namespace HHTools
{
    public class PropertyItem : DependencyObject, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Handlers receive the exception wrapped in ExceptionEventArgs; nothing is raised when no
        /// handler is attached.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ValueError;

        private void OnValueError(Exception ex)
        {
            if (ValueError != null) ValueError(this, new ExceptionEventArgs(ex));
        }

        public PropertyItem() { }

        /// <summary>
        /// _NotifyValueUpdate stays false while Value is first assigned, so the initial value never
        /// reaches Setter. Visibility starts Collapsed to match Visible's default of false.
        /// ReferenceField is still null here, so the icon key comes out as "Reset_Changed".
        /// </summary>
        public PropertyItem(Type propertyType, object value, string displayName)
        {
            _NotifyValueUpdate = false;
            InvalidValue = false;
            this.PropertyType = propertyType;
            this.DisplayName = displayName;
            this.Value = value;
            this.Category = "Default";
            _NotifyValueUpdate = true;
            this.Visibility = Visibility.Collapsed;
            this.PropertyChanged += PropertyItem_PropertyChanged;
            BuildResetIconKey();
        }

        public string ResetIcon { get; set; }
        /// <summary>
        /// Reads the dynamic ReferenceField at runtime; with no reference field the item counts as
        /// changed, not default.
        /// </summary>
        public bool IsDefaultValue
        {
            get
            {
                if (ReferenceField != null)
                {
                    return ReferenceField.IsDefaultValue;
                }
                return false;
            }
        }
        /// <summary>
        /// First asks the reference field to re-announce IsDefaultValue so its bindings refresh,
        /// then picks "Reset_Default" or "Reset_Changed" and announces ResetIcon.
        /// </summary>
        public void BuildResetIconKey()
        {
            if (ReferenceField != null) ReferenceField.OnPropertyChanged("IsDefaultValue");
            string suffix = "";
            if (IsDefaultValue)
            {
                suffix = "Default";
            }
            else
            {
                suffix = "Changed";
            }
            ResetIcon = "Reset_" + suffix;
            OnPropertyChanged("ResetIcon");
        }
        /// <summary>
        /// Returns the reference field parent's HandlerName, or an empty string when either the
        /// field or its parent is missing.
        /// </summary>
        public string AbstractResourceType
        {
            get
            {
                if (ReferenceField != null && ReferenceField.ParentObject != null)
                {
                    return ReferenceField.ParentObject.HandlerName;
                }
                return "";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        /// <summary>
        /// Does nothing; it is attached in the constructor and detached in Dispose.
        /// </summary>
        void PropertyItem_PropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public PropertyGrid PG { get; set; }
        public String Description { get; set; }
        public String DisplayName { get; set; }
        public bool Conflicted { get; set; }
        public string Category { get; set; }
        public Func<object, bool> UpdateFromSourceNotifier { get; set; }
        /// <summary>
        /// Returning false marks the value invalid in UpdateValue.
        /// </summary>
        public Func<object, bool> Setter { get; set; }
        public Func<bool> ResetValue { get; set; }
        public Action<EHHBaseObjectFieldVisibility> UpdateVisibilityNotifier { get; set; }
        /// <summary>
        /// Notifications are suspended while Value is set, so the source's own value is not written
        /// back through Setter. A value from the source clears InvalidValue, then the optional
        /// notifier runs. The method always returns true.
        /// </summary>
        public bool UpdateFromSource(object newValue)
        {
            _NotifyValueUpdate = false;
            Value = newValue;
            _NotifyValueUpdate = true;
            if (InvalidValue) InvalidValue = false;
            if (UpdateFromSourceNotifier != null) UpdateFromSourceNotifier(newValue);
            return true;
        }

        public bool OnResetValue()
        {
            // Reports success when no ResetValue callback is set.
            return ResetValue != null ? ResetValue() : true;
        }

        public void UpdateVisibility(EHHBaseObjectFieldVisibility visibility)
        {
            // A dirty reference field blocks every change below, including the notifier call.
            if (ReferenceField != null && ReferenceField.IsDirty) return;
            // Field_Frozen makes the row read-only and Field_Invisible hides it; any other state
            // leaves it editable and visible.
            this.ReadOnly = visibility == EHHBaseObjectFieldVisibility.Field_Frozen;
            this.Visible = visibility != EHHBaseObjectFieldVisibility.Field_Invisible;
            BuildResetIconKey();
            if (this.CommonReferenceFields != null)
            {
                // Conflicted becomes true as soon as one common field's value differs from
                // ReferenceField by ValueEquals; an empty list gives false.
                bool flag = false;
                foreach (var item in this.CommonReferenceFields)
                {
                    if (!item.ValueEquals(ReferenceField as HHBaseObjectField))
                    {
                        flag = true;
                        break;
                    }
                }
                this.Conflicted = flag;
                OnPropertyChanged("Conflicted");
            }
            if (UpdateVisibilityNotifier != null) UpdateVisibilityNotifier(visibility);
        }

        public dynamic ReferenceField { get; set; }
        public List<HHBaseObjectField> CommonReferenceFields { get; set; }

        #region Dependency Properties

        /// <summary>
        /// Value and Visible carry change callbacks; the other properties are plain storage for
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyItem), new PropertyMetadata(null, new PropertyChangedCallback(OnValueChanged)));
        public static readonly DependencyProperty InvalidValueProperty =
            DependencyProperty.Register("InvalidValue", typeof(bool), typeof(PropertyItem), new PropertyMetadata(false));
        public static readonly DependencyProperty ReadOnlyProperty =
            DependencyProperty.Register("ReadOnly", typeof(bool), typeof(PropertyItem), new PropertyMetadata(false));
        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible", typeof(bool), typeof(PropertyItem), new PropertyMetadata(false, new PropertyChangedCallback(OnVisibilityChanged)));
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(PropertyItem));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// For example, "42" with PropertyType int becomes 42 before it reaches Setter. A
        /// conversion error, an exception from Setter or a false result sets InvalidValue, and true
        /// clears it. When Setter is null, a successful conversion leaves InvalidValue as it was.
        /// </summary>
        public void UpdateValue(object newValue)
        {
            try
            {
                newValue = Convert.ChangeType(newValue, this.PropertyType);
                if (Setter != null) InvalidValue = !Setter(newValue);
            }
            catch
            {
                InvalidValue = true;
            }
        }

        /// <summary>
        /// Forwards to UpdateValue only when notifications are on, the new and old values compare
        /// unequal with != on object, and a Setter exists.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyItem propertyItem = d as PropertyItem;
            if (d != null)
            {
                if (propertyItem._NotifyValueUpdate == true)
                {
                    if (e.NewValue != e.OldValue)
                    {
                        if (propertyItem.Setter != null)
                            propertyItem.UpdateValue(e.NewValue);
                    }
                }
            }
        }

        public object Attributes { get; set; }
        public Type EditorType { get; set; }
        /// <summary>
        /// Created on first read by EditorService.GetEditor and cached in _Editor after that.
        /// </summary>
        public ValueEditorBase Editor
        {
            get
            {
                if (_Editor == null) _Editor = EditorService.GetEditor(this);
                return _Editor;
            }
        }
        public Type PropertyType { get; set; }

        public bool InvalidValue
        {
            get { return (bool)GetValue(InvalidValueProperty); }
            set { SetValue(InvalidValueProperty, value); }
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        /// <summary>
        /// False during construction and UpdateFromSource; an item made with the parameterless
        /// constructor keeps it false, so its Value changes never reach Setter.
        /// </summary>
        protected bool _NotifyValueUpdate = false;

        /// <summary>
        /// True maps to Visible and false to Collapsed, so Hidden is never used.
        /// </summary>
        private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyItem propertyItem = d as PropertyItem;
            if (d != null)
            {
                if ((bool)(e.NewValue as bool?))
                    propertyItem.Visibility = System.Windows.Visibility.Visible;
                else
                    propertyItem.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion

        private ValueEditorBase _Editor;
        /// <summary>
        /// Removing a newly made delegate still detaches a matching entry, because delegate removal
        /// matches on target and method. The reference field's subscriptions are removed only when
        /// its Notifiers member is non-null.
        /// </summary>
        public void Dispose()
        {
            PropertyChanged -= PropertyItem_PropertyChanged;
            if (ReferenceField != null && ReferenceField.Notifiers != null)
            {
                ReferenceField.VisibilityUpdaters -= new Action<EHHBaseObjectFieldVisibility>(UpdateVisibility);
                ReferenceField.Notifiers -= new Func<object, bool>(UpdateFromSource);
            }
        }
    }
}
