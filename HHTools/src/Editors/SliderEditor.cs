/*
 * Edits a numeric property (a float vector, float, int or uint) through one slider per attribute
 * dimension, and keeps the sliders and the property in step in both directions. Slider edits reach
 * OnPropertyChanged, which writes the property inside a ValidateField global transaction. A
 * validation request hops to the PK thread and back to the UI thread, then replays that write with
 * the validate flag set. Source changes arrive through UpdateFromSourceNotifier and refresh the
 * sliders. The _UpdateSource counter joins the two directions: it stays raised from a write until
 * a round trip through both dispatchers, and while it is raised, source updates leave the sliders
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace HHTools.Editors
{
	public class SliderEditor : ValueEditorBase
	{
		/// <summary>
		/// True only while _ValidateValueEnd's call to OnPropertyChanged runs; while it is set, the
		/// write first passes the mouse-down or old value to UpdateValueAndAddIFNSDlider.
		/// </summary>
		private bool m_ValidateValue;

		/// <summary>
		/// One slider per Attribute.Dimension, in the same order as the stack panel children and
		/// the vector components.
		/// </summary>
		private List<SliderValueControl> m_Sliders;

		/// <summary>
		/// Index of the slider whose value a non-vector property takes when several sliders are
		/// shown; it starts at 0 and is kept between calls, so a validation, which has no sender,
		/// commits the slider last moved.
		/// </summary>
		private int m_ScalarSlider;

		private StackPanel m_StackPanel;

		private SliderValueControlAttributes Attribute;

		private PropertyItem Owner;

		/// <summary>
		/// Reentrancy counter shared by both update directions: while it is positive,
		/// OnPropertyChanged and UpdateFromSourceNotifier do nothing.
		/// </summary>
		public int _UpdateSource;

        /// <summary>
        /// Returns defaultValue when Convert.ToInt32 throws, for example on an out-of-range value;
        /// a float rounds to nearest with ties to even, so 2.5f gives 2 and 3.5f gives 4.
        /// </summary>
        private int _SafeConvert_ToInt32(object value, int defaultValue)
        {
            int retVal = defaultValue;
            try
            {
                retVal = System.Convert.ToInt32(value);
            }
            catch { }
            return retVal;
        }
 
        /// <summary>
        /// Same pattern for uint: a negative float such as -1f makes Convert.ToUInt32 throw an
        /// OverflowException, so defaultValue comes back.
        /// </summary>
        private uint _SafeConvert_ToUInt32(object value, uint defaultValue)
        {
            uint retVal = defaultValue;
            try
            {
                retVal = System.Convert.ToUInt32(value);
            }
            catch { }
            return retVal;
        }

        /// <summary>
        /// Same pattern for float, used to turn int and uint property values into slider values,
        /// with the default on failure.
        /// </summary>
        private float _SafeConvert_ToSingle(object value, float defaultValue)
        {
            float retVal = defaultValue;
            try
            {
                retVal = System.Convert.ToSingle(value);
            }
            catch { }
            return retVal;
        }

		/// <summary>
		/// For any property type other than the four handled ones, the constructor returns early,
		/// before the stack panel is added and before the owner's notifiers are subscribed.
		/// </summary>
		public SliderEditor(PropertyItem property)
			: base(property)
		{
			this.Owner = property;
			this.m_StackPanel = new StackPanel();
			this.m_Sliders = new List<SliderValueControl>();
			this.Attribute = (property.Attributes as SliderValueControlAttributes);
			if (this.Attribute != null)
			{
                HHBaseObjectVector<float> values = new HHBaseObjectVector<float>();
				
				// prepare values
				if (property.PropertyType == typeof(HHBaseObjectVector<float>))
				{
                    // the generic case for vectors
                    var vector = property.Value as HHBaseObjectVector<float>;
					for (int i = 0; i < this.Attribute.Dimension; i++)
					{
						// Example: Dimension 3 with the vector {1, 2} yields {1, 2, 0}; a null
						// vector yields all zeros and components past Dimension are ignored.
						if (vector == null || i >= vector.Count)
						{
							values.Add(0);
						}
						else
						{
							values.Add(vector[i]);
						}
					}
				}
				else if (property.PropertyType == typeof(float))
				{
					// A direct cast, so Value must be a boxed float here, unlike the int and uint
					// branches, which convert.
					float value = (float)property.Value;
					for (int i = 0; i < this.Attribute.Dimension; i++)
					{
						values.Add(value);
					}
				}
				else if (property.PropertyType == typeof(int))
				{
					float value = _SafeConvert_ToSingle(property.Value, 0);
					for (int i = 0; i < this.Attribute.Dimension; i++)
					{
						values.Add(value);
					}
				}
				else if (property.PropertyType == typeof(uint))
				{
					float value = _SafeConvert_ToSingle(property.Value, 0);
					for (int i = 0; i < this.Attribute.Dimension; i++)
					{
						values.Add(value);
					}
				}
				else
				{
					return;
				}

                for (int i = 0; i < this.Attribute.Dimension; i++)
                {
                    SliderValueControl sliderValueControl = new SliderValueControl();
                    sliderValueControl.SetMinMax(this.Attribute.Minimum, this.Attribute.Maximum, this.Attribute.IsClamped, this.Attribute.IsIntegerType);
                    sliderValueControl.Value = _SafeConvert_ToSingle(values[i], 0);
                    sliderValueControl.IsSliderVisible = Visibility.Visible;
                    // Slider edits drive OnPropertyChanged and validation requests drive
                    // ValidateValue.
                    sliderValueControl.ValueChangedHandler = (EventHandler)Delegate.Combine(sliderValueControl.ValueChangedHandler, new EventHandler(this.OnPropertyChanged));
                    sliderValueControl.ValidateValueHandler = (ValidateHandler)Delegate.Combine(sliderValueControl.ValidateValueHandler, new ValidateHandler(this.ValidateValue));
                    // Read-only properties start with disabled sliders; UpdateVisibility can
                    // change this later.
                    sliderValueControl.IsEnabled = !property.ReadOnly;
                    this.m_Sliders.Add(sliderValueControl);
                    this.m_StackPanel.Children.Add(sliderValueControl);
                }
			}
			base.Children.Add(this.m_StackPanel);
			PropertyItem sourceOwner = this.Owner;
			sourceOwner.UpdateFromSourceNotifier = (Func<object, bool>)Delegate.Combine(sourceOwner.UpdateFromSourceNotifier, new Func<object, bool>(this.UpdateFromSourceNotifier));
			PropertyItem visibilityOwner = this.Owner;
			visibilityOwner.UpdateVisibilityNotifier = (Action<EHHBaseObjectFieldVisibility>)Delegate.Combine(visibilityOwner.UpdateVisibilityNotifier, new Action<EHHBaseObjectFieldVisibility>(this.UpdateVisibility));
		}

		/// <summary>
		/// Delegate.Remove finds the handlers because a new delegate for the same instance method
		/// compares equal to the one added in the constructor.
		/// </summary>
		public override void OnDispose()
		{
			PropertyItem sourceOwner = this.Owner;
			sourceOwner.UpdateFromSourceNotifier = (Func<object, bool>)Delegate.Remove(sourceOwner.UpdateFromSourceNotifier, new Func<object, bool>(this.UpdateFromSourceNotifier));
			PropertyItem visibilityOwner = this.Owner;
			visibilityOwner.UpdateVisibilityNotifier = (Action<EHHBaseObjectFieldVisibility>)Delegate.Remove(visibilityOwner.UpdateVisibilityNotifier, new Action<EHHBaseObjectFieldVisibility>(this.UpdateVisibility));
		}

		/// <summary>
		/// Field_Visible enables every slider even when the property is read-only, overriding the
		/// constructor's setting.
		/// </summary>
		public void UpdateVisibility(EHHBaseObjectFieldVisibility visibility)
		{
			foreach (SliderValueControl current in this.m_Sliders)
			{
				// Only Frozen and Visible change the enabled state. Any other value leaves the
				// sliders as they are.
				if (visibility == EHHBaseObjectFieldVisibility.Field_Frozen)
				{
					current.IsEnabled = false;
				}
				else if (visibility == EHHBaseObjectFieldVisibility.Field_Visible)
				{
					current.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Int and uint properties go through the safe float conversion, with 0 on failure; every
		/// other property type is cast straight to float.
		/// </summary>
		private float ConvertValueIFN(object o)
		{
			if (this.Property.PropertyType == typeof(int))
			{
                return _SafeConvert_ToSingle(o, 0);
			}
			if (this.Property.PropertyType == typeof(uint))
			{
                return _SafeConvert_ToSingle(o, 0);
			}
            {
                return (float)o;
            }
		}

		/// <summary>
		/// Returns false only when a slider reports it is mid-update; while a write is in flight it
		/// changes nothing yet still returns true.
		/// </summary>
		private bool UpdateFromSourceNotifier(object o)
		{
			
			foreach (SliderValueControl current in this.m_Sliders)
			{
				if (current.IsUpdating())
				{
					return false;
				}
			}
			if (this._UpdateSource <= 0)
			{
				// Raised here so that any OnPropertyChanged call made while the sliders are being
				// set does nothing.
				Interlocked.Increment(ref this._UpdateSource);
				if (this.Attribute.Dimension == 1)
				{
					this.m_Sliders[0].Value = this.ConvertValueIFN(o);
				}
				else if (this.Property.PropertyType != typeof(HHBaseObjectVector<float>))
				{
					// A scalar source fills every slider with the same value.
					float value = this.ConvertValueIFN(o);
					foreach (SliderValueControl current in this.m_Sliders)
					{
						current.Value = value;
					}
				}
				else
				{
                    // Components go in order to sliders 0, 1 and so on, and a shorter vector
                    // leaves the remaining sliders unchanged.
                    dynamic values = o;
                    int sliderIdx = 0;
                    foreach (dynamic o2 in values)
                    {
                        {
                            SliderValueControl sliderValueControl = this.m_Sliders[sliderIdx++];
                            sliderValueControl.Value = ConvertValueIFN(o2);
                        }
					}
				}
				Interlocked.Decrement(ref this._UpdateSource);
			}
			return true;
		}

		/// <summary>
		/// Runs on the PK thread and ignores its float argument; it posts _ValidateValueEnd to the
		/// UI dispatcher at Background priority.
		/// </summary>
		public void _ValidateValueEndPK(float value)
		{
			DispatcherHelper.UIThread.GetDispatcher().BeginInvoke(new Action(this._ValidateValueEnd), DispatcherPriority.Background, new object[0]);
		}

		/// <summary>
		/// The null sender makes the non-vector multi-slider case reuse m_ScalarSlider.
		/// </summary>
		public void _ValidateValueEnd()
		{
			this.m_ValidateValue = true;
			this.OnPropertyChanged(null, EventArgs.Empty);
			this.m_ValidateValue = false;
		}

		/// <summary>
		/// oldValue is not used, because the write takes its old values from the sliders.
		/// </summary>
		public void ValidateValue(object oldValue)
		{
			DispatcherHelper.PKThread.BeginInvoke(new Action<float>(this._ValidateValueEndPK), new object[]
			{
				42f
			});
		}

		/// <summary>
		/// Does nothing if _UpdateSource is already positive; otherwise the counter stays raised
		/// after return until _OnFinishUpdateSource lowers it.
		/// </summary>
		public void OnPropertyChanged(object sender, EventArgs e)
		{
			if (this._UpdateSource <= 0)
			{
				Interlocked.Increment(ref this._UpdateSource);
				if (this.Attribute.Dimension == 1)
				{
					float valueOnMouseDown = this.m_Sliders[0].ValueOnMouseDown;
					float value = this.m_Sliders[0].Value;
					if (this.Property.PropertyType == typeof(int))
					{
                        if (this.m_ValidateValue)
                        {
                            this.Property.ReferenceField.UpdateValueAndAddIFNSDlider(_SafeConvert_ToInt32(valueOnMouseDown, 0));
                        }
                        this.Property.ReferenceField.ParentObject.File.ActionManager.CreateAndRegisterGlobalTransaction("ValidateField", "ValidateField " + Property.DisplayName, null);
                        // If the slider value cannot convert, the mouse-down value is used; for
                        // example, a slider at 3.5f stores 4.
                        this.Property.Value = _SafeConvert_ToInt32(value, _SafeConvert_ToInt32(valueOnMouseDown, 0));
                        this.Property.ReferenceField.ParentObject.File.ActionManager.InvokeEndLastTransaction();
                    }
					else if (this.Property.PropertyType == typeof(uint))
					{
                        if (this.m_ValidateValue)
                        {
                            this.Property.ReferenceField.UpdateValueAndAddIFNSDlider(_SafeConvert_ToUInt32(valueOnMouseDown, 0));
                        }
                        this.Property.ReferenceField.ParentObject.File.ActionManager.CreateAndRegisterGlobalTransaction("ValidateField", "ValidateField " + Property.DisplayName, null);
                        // For example, a slider at -2f falls back to the mouse-down value, or to 0
                        // if that is negative too.
                        this.Property.Value = (_SafeConvert_ToUInt32(value, _SafeConvert_ToUInt32(valueOnMouseDown, 0)));
                        this.Property.ReferenceField.ParentObject.File.ActionManager.InvokeEndLastTransaction();
                    }
					else
					{
                        if (this.m_ValidateValue)
                        {
                            this.Property.ReferenceField.UpdateValueAndAddIFNSDlider(valueOnMouseDown);
                        }
                        this.Property.ReferenceField.ParentObject.File.ActionManager.CreateAndRegisterGlobalTransaction("ValidateField", "ValidateField " + Property.DisplayName, null);
                        this.Property.Value = (value);
                        this.Property.ReferenceField.ParentObject.File.ActionManager.InvokeEndLastTransaction();
                    }
				}
				else
				{
					// For int and uint properties, each value is rounded through the integer
					// conversion and stored as a float component, so 1.6f becomes 2.
					HHBaseObjectVector<float> oldValues = new HHBaseObjectVector<float>();
					HHBaseObjectVector<float> ValidatedValue = new HHBaseObjectVector<float>();
					foreach (SliderValueControl current in this.m_Sliders)
					{
						if (this.Property.PropertyType == typeof(int))
						{
							int oldInt = _SafeConvert_ToInt32(current.OldValue, 0);
							oldValues.Add(oldInt);
							ValidatedValue.Add(_SafeConvert_ToInt32(current.Value, oldInt));
						}
						else if (this.Property.PropertyType == typeof(uint))
						{
							uint oldUInt = _SafeConvert_ToUInt32(current.OldValue, 0);
							oldValues.Add(oldUInt);
							ValidatedValue.Add(_SafeConvert_ToUInt32(current.Value, oldUInt));
						}
						else
						{
							oldValues.Add(current.OldValue);
							ValidatedValue.Add(current.Value);
						}
					}

                    object oldValue = oldValues;
                    object newValue = ValidatedValue;
                    if (this.Property.PropertyType != typeof(HHBaseObjectVector<float>))
                    {
                        // A scalar property takes the slider that changed last; a validation has
                        // no sender and commits that same slider.
                        if (sender is SliderValueControl)
                            this.m_ScalarSlider = this.m_Sliders.IndexOf((SliderValueControl)sender);
                        int k = this.m_ScalarSlider;
                        if (this.Property.PropertyType == typeof(int))
                        {
                            oldValue = _SafeConvert_ToInt32(oldValues[k], 0);
                            // Unlike the single-slider path, a failed conversion here falls back
                            // to 0 rather than the old value.
                            newValue = _SafeConvert_ToInt32(ValidatedValue[k], 0);
                        }
                        else if (this.Property.PropertyType == typeof(uint))
                        {
                            oldValue = _SafeConvert_ToUInt32(oldValues[k], 0);
                            newValue = _SafeConvert_ToUInt32(ValidatedValue[k], 0);
                        }
                        else
                        {
                            oldValue = oldValues[k];
                            newValue = ValidatedValue[k];
                        }
                    }

                    if (this.m_ValidateValue)
                    {
                        // Dynamic dispatch picks the overload that matches the boxed type: int,
                        // uint, float or the vector.
                        this.Property.ReferenceField.UpdateValueAndAddIFNSDlider((dynamic)oldValue);
                    }
                    this.Property.ReferenceField.ParentObject.File.ActionManager.CreateAndRegisterGlobalTransaction("ValidateField", "ValidateField " + Property.DisplayName, null);
                    this.Property.Value = newValue;
                    this.Property.ReferenceField.ParentObject.File.ActionManager.InvokeEndLastTransaction();
                }
				// The decrement is deferred: it goes first to the PK thread and from there to the
				// UI thread.
				DispatcherHelper.PKThread.BeginInvoke(new Action(this._OnFinishUpdateSource), new object[0]);
			}
		}

		/// <summary>
		/// On the PK thread, CheckAccess is true, so the method re-posts itself to the UI thread;
		/// the counter drops only there.
		/// </summary>
		private void _OnFinishUpdateSource()
		{
			if (DispatcherHelper.PKThread.CheckAccess())
			{
				DispatcherHelper.UIThread.BeginInvoke(new Action(this._OnFinishUpdateSource), new object[0]);
				return;
			}
			Interlocked.Decrement(ref this._UpdateSource);
		}

		/// <summary>
		/// Gives keyboard focus to the panel holding the sliders rather than to any one slider.
		/// </summary>
		public override void FocusFirstElement()
		{
			System.Windows.Input.Keyboard.Focus(this.m_StackPanel);
		}
	}
}
