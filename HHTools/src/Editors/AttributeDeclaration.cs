/*
 * View model for one attribute declaration in the particle editor's attribute list, backed by an
 * HHBaseObject whose fields hold the type string, name, description, and min, max and default
 * values stored under per-type suffixes such as "F2" or "I3". Field notifiers registered in the
 * constructor re-raise the UI-bound properties (component visibility, sliders, min/max, current
 * values) when stored fields change. Current values live on the native side: UpdateCurrentValues
 * sends the name pointer, a four-slot unmanaged buffer and a callback, and OnNotify copies that
 * buffer into m_CurrentValuesF and refreshes on the UI thread. A type change converts the stored
 * min, max and default into the fields for the new suffix, then resets the current values to the
 * new default. Undoable edits are wrapped in ActionManager global transactions.
 */
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Runtime.InteropServices;

namespace HHTools.Editors
{
    public class AttributeDeclaration : AttributeDefinition
    {
        public DelegateCommand            RemoveAttributeCommand { get; set; }
        public DelegateCommand<AttributeDefinition> AddAttributeCommand { get; set; }
        public DelegateCommand            AttributeSetAsDefaultCommand { get; set; }
        public DelegateCommand            AttributeResetCommand { get; set; }
        public DelegateCommand            ToggleSettingsVisibilityCommand { get; set; }

        /// <summary>
        /// Unmanaged ANSI copy of the attribute name, passed to native GetAttribute.
        /// UpdateAttributeNamePtr replaces it and DisposePtrs frees it.
        /// </summary>
        IntPtr m_PtrAttributeName = IntPtr.Zero;
        /// <summary>
        /// Static, so every instance hands the same four-slot buffer to native GetAttribute.
        /// OnNotify reads it back as four floats or four ints depending on m_Type; both are four
        /// bytes wide.
        /// </summary>
        private static IntPtr m_PtrCurrentValues = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(float)) * 4);
        /// <summary>
        /// Managed copy of the last native readback, held as floats even for int attributes. Only
        /// OnNotify writes it; the CurrentValueF setters do not.
        /// </summary>
        private float[] m_CurrentValuesF = new float[4];

        /// <summary>
        /// m_Type and m_Dimension come from ParseType. The three strings are full field names such
        /// as "MinValueF3", and GetValueCpntF uses them to read the active min, max and default.
        /// </summary>
        private Type m_Type;
        private string m_MinString;
        private string m_MaxString;
        private string m_ValueString;
        private int m_Dimension = 1;

        public delegate void NotifyDelegate();
        /// <summary>
        /// Kept in a field so the delegate whose function pointer goes to native code stays
        /// referenced by this object between calls.
        /// </summary>
        private NotifyDelegate _NotifyDelegate;

        /// <summary>
        /// The fields whose change calls OnBaseObjectNotifier. They are kept in a list so OnDispose
        /// can unsubscribe exactly the same set.
        /// </summary>
        List<string> m_NotifiersFields = new List<string>();
        /// <summary>
        /// While true, the six-argument ConvertValues returns at once. It is raised during
        /// construction and during each per-field conversion.
        /// </summary>
        bool _UpdatingValue;




        public AttributeDeclaration(ParticleEditor ed, ParticleEditor_Attributes attrEditor, HHBaseObject decl)
            : base(ed, attrEditor, decl)
        {
            _NotifyDelegate = new NotifyDelegate(OnNotify);

            _Background = Brushes.Transparent;
            EditorAttributes = attrEditor;
            Editor = ed;
            BaseObject = decl;


            RemoveAttributeCommand                = new DelegateCommand(       OnRemoveAttribute);
            AddAttributeCommand                   = new DelegateCommand<AttributeDefinition>(OnAddAttribute);
            AttributeSetAsDefaultCommand          = new DelegateCommand(       OnAttributeSetAsDefault);
            AttributeResetCommand                 = new DelegateCommand(       OnAttributeReset);
            ToggleSettingsVisibilityCommand       = new DelegateCommand(       OnToggleSettingsVisibility);

            // Type changes reach this object through two routes: the PropertyChanged "Value"
            // event, which refreshes bindings, and the Notifiers hook, which reparses the type and
            // converts the stored values.
            BaseObject["AttributeType"].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ParticleEditor_Attributes_PropertyChanged);
            BaseObject["AttributeType"].Notifiers += OnTypeChanges;
            BaseObject["AttributeName"].PreNotifiers += OnNameChanging;
            BaseObject["AttributeName"].Notifiers += OnNameChanged;

            BaseObject["AttributeDescription"].Notifiers += OnDescriptionChanged;

            m_NotifiersFields.Add("HasMin");
            m_NotifiersFields.Add("HasMax");

            m_NotifiersFields.Add("DefaultValueF1");
            m_NotifiersFields.Add("DefaultValueF2");
            m_NotifiersFields.Add("DefaultValueF3");
            m_NotifiersFields.Add("DefaultValueF4");

            m_NotifiersFields.Add("DefaultValueI1");
            m_NotifiersFields.Add("DefaultValueI2");
            m_NotifiersFields.Add("DefaultValueI3");
            m_NotifiersFields.Add("DefaultValueI4");


            m_NotifiersFields.Add("MinValueF1");
            m_NotifiersFields.Add("MinValueF2");
            m_NotifiersFields.Add("MinValueF3");
            m_NotifiersFields.Add("MinValueF4");

            m_NotifiersFields.Add("MinValueI1");
            m_NotifiersFields.Add("MinValueI2");
            m_NotifiersFields.Add("MinValueI3");
            m_NotifiersFields.Add("MinValueI4");


            m_NotifiersFields.Add("MaxValueF1");
            m_NotifiersFields.Add("MaxValueF2");
            m_NotifiersFields.Add("MaxValueF3");
            m_NotifiersFields.Add("MaxValueF4");

            m_NotifiersFields.Add("MaxValueI1");
            m_NotifiersFields.Add("MaxValueI2");
            m_NotifiersFields.Add("MaxValueI3");
            m_NotifiersFields.Add("MaxValueI4");


            // OnDispose builds a new delegate from the same method and removes that. Delegate
            // equality compares target and method, so the removal matches this subscription.
            Func<object, bool> self = OnBaseObjectNotifier;
            foreach (string fieldName in m_NotifiersFields)
            {
                BaseObject[fieldName].RegisterActionEvenIfNotSerializable = true;
                BaseObject[fieldName].Notifiers += self;
            }

            // At this point m_Type is Float and m_Dimension is 1, so OnTypeChanges would see an
            // old suffix of "F1". The guard stops it from converting F1 fields into the real
            // type's fields on first load.
            _UpdatingValue = true;

            OnDescriptionChanged(BaseObject["AttributeDescription"].Value);
            // The name pointer must exist before OnTypeChanges, because that call ends in
            // OnRefresh, which sends m_PtrAttributeName to native GetAttribute.
            UpdateAttributeNamePtr(BaseObject["AttributeName"].Value);
            OnTypeChanges(BaseObject["AttributeType"].Value);

            // Pushes the stored default to the native side through the CurrentValueF setters.
            OnAttributeReset();
            _UpdatingValue = false;
        }

        public override void OnDispose()
        {
            // Creating a new handler here removes the one added in the constructor, because
            // delegate equality compares target and method.
            BaseObject["AttributeType"].PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ParticleEditor_Attributes_PropertyChanged);
            BaseObject["AttributeType"].Notifiers -= OnTypeChanges;
            BaseObject["AttributeName"].PreNotifiers -= OnNameChanging;
            BaseObject["AttributeName"].Notifiers -= OnNameChanged;

            BaseObject["AttributeDescription"].Notifiers -= OnDescriptionChanged;

            Func<object, bool> self = OnBaseObjectNotifier;
            foreach (string fieldName in m_NotifiersFields)
            {
                BaseObject[fieldName].Notifiers -= self;
            }

            // Only the per-instance name pointer is released here. The static value buffer is
            // shared by all instances.
            DisposePtrs();
        }

        ~AttributeDeclaration()
        {
            // DisposePtrs zeroes the pointer after freeing it, so this call after OnDispose frees
            // nothing twice.
            DisposePtrs();
        }


        /// <summary>
        /// Runs on the UI thread through BeginInvoke from OnNotify. Raising the changes there lets
        /// bindings and the default check see the newly copied values.
        /// </summary>
        private void _RefreshValues()
        {
            OnPropertyChanged("CurrentValueF4");
            OnPropertyChanged("CurrentValueF3");
            OnPropertyChanged("CurrentValueF2");
            OnPropertyChanged("CurrentValueF1");
            CheckIsDefaultValue();
        }

        /// <summary>
        /// Callback reached through the function pointer given to GetAttribute. For Float all four
        /// slots are copied as they are. For Int only the first m_Dimension slots are converted, so
        /// higher slots keep whatever they held before.
        /// </summary>
        private void OnNotify()
        {
            switch (m_Type)
            {
            case Type.Float:
                Marshal.Copy(m_PtrCurrentValues, m_CurrentValuesF, 0, 4);
                break;

            case Type.Int:
                int[] iNotifyValues = new int[4];
                Marshal.Copy(m_PtrCurrentValues, iNotifyValues, 0, 4);
                for (int dimCpnt = 0; dimCpnt < m_Dimension; ++dimCpnt)
                {
                    m_CurrentValuesF[dimCpnt] = iNotifyValues[dimCpnt];
                }
                break;
            }

            DispatcherHelper.UIThread.BeginInvoke((System.Action)_RefreshValues);
        }

        public void UpdateCurrentValues()
        {
            // Arguments in order: the name pointer, the shared buffer, its slot count of 4, and
            // the callback that OnNotify answers.
            Editor.NativeEditor.AsyncInvokeDelegate("GetAttribute", m_PtrAttributeName, m_PtrCurrentValues, 4, Marshal.GetFunctionPointerForDelegate(_NotifyDelegate));
        }

        private void UpdateAttributeNamePtr(string name)
        {
            // Frees the previous copy before replacing it, so each rename leaves one live name
            // allocation.
            if (m_PtrAttributeName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_PtrAttributeName);
            }

            m_PtrAttributeName = Marshal.StringToHGlobalAnsi(name);
        }

        private void DisposePtrs()
        {
            if (m_PtrAttributeName != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_PtrAttributeName);
                // Zeroed so a later call, for example from the finalizer after OnDispose, skips
                // the free.
                m_PtrAttributeName = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Called for every field in m_NotifiersFields. Any change to min, max, default or
        /// HasMin/HasMax can alter visibility, slider ranges and the default check, so all of them
        /// are raised.
        /// </summary>
        private bool OnBaseObjectNotifier(object o)
        {
            OnPropertyChanged("F2Visibility");
            OnPropertyChanged("F3Visibility");
            OnPropertyChanged("F4Visibility");

            OnPropertyChanged("SliderVisibilityF1");
            OnPropertyChanged("SliderVisibilityF2");
            OnPropertyChanged("SliderVisibilityF3");
            OnPropertyChanged("SliderVisibilityF4");

            OnPropertyChanged("CurrentValueF1");
            OnPropertyChanged("CurrentValueF2");
            OnPropertyChanged("CurrentValueF3");
            OnPropertyChanged("CurrentValueF4");

            OnPropertyChanged("MinF1");
            OnPropertyChanged("MinF2");
            OnPropertyChanged("MinF3");
            OnPropertyChanged("MinF4");

            OnPropertyChanged("MaxF1");
            OnPropertyChanged("MaxF2");
            OnPropertyChanged("MaxF3");
            OnPropertyChanged("MaxF4");

            CheckIsDefaultValue();
            return true;
        }

        private void ParticleEditor_Attributes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names on the AttributeType field are ignored.
            if (e.PropertyName == "Value")
            {
                OnBaseObjectNotifier(null);
            }
        }


        public override void OnRefresh()
        {
            // Asks native for fresh values. CheckIsDefaultValue runs now against the old
            // m_CurrentValuesF, and runs again once _RefreshValues gets the answer.
            UpdateCurrentValues();
            CheckIsDefaultValue();
        }

        /// <summary>
        /// Examples: "int3" gives Int and 3; "float2" gives Float and 2. "float" gives Float and 1,
        /// because its last character 't' falls to the default case. Any string not starting with
        /// "int" is Float.
        /// </summary>
        static void ParseType(string type, out Type outType, out int outDimension)
        {
            if (type.StartsWith("int"))
            {
                outType = Type.Int;
            }
            else
            {
                outType = Type.Float;
            }

            char c = type[type.Length - 1];
            switch (c)
            {
            case '4':
                outDimension = 4;
                break;

            case '3':
                outDimension = 3;
                break;

            case '2':
                outDimension = 2;
                break;

            case '1':
            default:
                outDimension = 1;
                break;
            }
        }

        /// <summary>
        /// Rounds away from zero: 2.1 gives 3, -2.1 gives -3 (Ceiling(2.1) times -1), and 2.0 stays
        /// 2. Zero stays zero because Math.Sign returns 0.
        /// </summary>
        float GetRoundedValue(float value)
        {
            float fValue = value;
            float fSign = Math.Sign(fValue);
            float fAbsValue = Math.Abs(fValue);
            return (float)Math.Ceiling(fAbsValue) * fSign;
        }


        /// <summary>
        /// Copies one stored value from the old field to the new one. Vector components wrap modulo
        /// the old size: [a, b] becoming 4-wide yields [a, b, a, b], and a scalar is repeated in
        /// every slot. Values read from a float source pass through GetRoundedValue only when the
        /// new type is int.
        /// </summary>
        void ConvertValues<_Type>(string oldFieldName, string newFieldName,
                                  int oldDimensions, int newDimensions,
                                  bool isOldTypeI)
        {
            // Dynamic because the old field can hold a scalar or a vector of int or float.
            // Indexing and the casts below are resolved at run time.
            dynamic oldValue = BaseObject[oldFieldName].Value;
            if (newDimensions > 1)
            {
                HHBaseObjectVector<_Type> vec = new HHBaseObjectVector<_Type>();

                for (int dimCpnt = 0; dimCpnt < newDimensions; ++dimCpnt)
                {
                    if (isOldTypeI || typeof(_Type) == typeof(float))
                    {
                        if (oldDimensions > 1)
                        {
                            // When shrinking, the modulo keeps the leading components: [a, b, c,
                            // d] becoming two-wide gives [a, b].
                            vec.Add((_Type)oldValue[dimCpnt % oldDimensions]);
                        }
                        else
                        {
                            vec.Add((_Type)oldValue);
                        }
                    }
                    else
                    {
                        if (oldDimensions > 1)
                        {
                            vec.Add((_Type)GetRoundedValue(oldValue[dimCpnt % oldDimensions]));
                        }
                        else
                        {
                            vec.Add((_Type)GetRoundedValue(oldValue));
                        }
                    }
                }

                BaseObject[newFieldName].Value = vec;
            }
            else
            {
                // This branch handles a scalar target, so it writes the field once when
                // newDimensions is 1.
                for (int dimCpnt = 0; dimCpnt < newDimensions; ++dimCpnt)
                {
                    if (isOldTypeI || typeof(_Type) == typeof(float))
                    {
                        if (oldDimensions > 1)
                        {
                            // A vector source shrinking to a scalar keeps its first component: [a,
                            // b, c] gives a.
                            BaseObject[newFieldName].Value = (_Type)oldValue[0];
                        }
                        else
                        {
                            BaseObject[newFieldName].Value = (_Type)oldValue;
                        }
                    }
                    else
                    {
                        if (oldDimensions > 1)
                        {
                            BaseObject[newFieldName].Value = (_Type)GetRoundedValue(oldValue[0]);
                        }
                        else
                        {
                            BaseObject[newFieldName].Value = (_Type)GetRoundedValue(oldValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds field names from a prefix and a suffix: "MinValue" with "F2" gives "MinValueF2".
        /// The guard keeps field writes made during the conversion from re-entering the outer
        /// overload.
        /// </summary>
        void ConvertValues(string fieldName,
                            string oldType, string newType, 
                            bool isOldTypeI, bool isNewTypeI, 
                            int oldDimensions, int newDimensions)
        {
            _UpdatingValue = true;
            string oldFieldName = fieldName + oldType;
            string newFieldName = fieldName + newType;


            if (isNewTypeI)
            {
                ConvertValues<int>(oldFieldName, newFieldName, oldDimensions, newDimensions, isOldTypeI);
            }
            else
            {
                ConvertValues<float>(oldFieldName, newFieldName, oldDimensions, newDimensions, isOldTypeI);
            }

            _UpdatingValue = false;
        }
        void ConvertValues(string oldType, string newType, 
                            bool isOldTypeI, bool isNewTypeI, 
                            int oldDimensions, int newDimensions)
        {
            // Skipped during construction, during a conversion already running, and while an
            // undo or redo puts the type back: it puts the values back too.
            if (_UpdatingValue || HHActions.ActionManager.IsOneActionIsExectuting())
            {
                return;
            }

            // Every stored value is converted before OnAttributeReset. That call reads
            // m_ValueString, which already names the new-type default, and pushes it to native.
            ConvertValues("MinValue", oldType, newType, isOldTypeI, isNewTypeI, oldDimensions, newDimensions);
            ConvertValues("MaxValue", oldType, newType, isOldTypeI, isNewTypeI, oldDimensions, newDimensions);
            ConvertValues("DefaultValue", oldType, newType, isOldTypeI, isNewTypeI, oldDimensions, newDimensions);

            OnAttributeReset();
        }

        /// <summary>
        /// Example: going from "float2" to "int3", the old suffix is "F2" and the new one is "I3".
        /// A MinValueF2 of [1.5, -0.2] becomes a MinValueI3 of [2, -1, 2].
        /// </summary>
        public bool OnTypeChanges(object o)
        {
            // The old suffix and dimension are captured first, because ParseType overwrites m_Type
            // and m_Dimension.
            bool isTypeFloat = m_Type == Type.Float;
            string fieldPostFix = (isTypeFloat ? "F" : "I") + m_Dimension.ToString();
            int oldDimension = m_Dimension;

            string type = BaseObject["AttributeType"].StringValue;
            ParseType(type, out m_Type, out m_Dimension);

            bool newIsTypeFloat = m_Type == Type.Float;
            string newFieldPostFix = (newIsTypeFloat ? "F" : "I") + m_Dimension.ToString();

            IconName = "Attribute" + newFieldPostFix;
            OnPropertyChanged("IconName");

            // These names must be set before ConvertValues and OnRefresh, since both read the
            // active fields through them.
            m_MinString = "MinValue" + newFieldPostFix;
            m_MaxString = "MaxValue" + newFieldPostFix;
            m_ValueString = "DefaultValue" + newFieldPostFix;

            ConvertValues(fieldPostFix, newFieldPostFix, !isTypeFloat, !newIsTypeFloat, oldDimension, m_Dimension);
            
            OnRefresh();
            return true;
        }

        public override string GetDescription()
        {
            // With no description, the attribute name is shown instead.
            return string.IsNullOrEmpty(_Description) ? BaseObject["AttributeName"].Value : _Description;
        }

        /// <summary>
        /// Returns false when any linked entry already has the new name. The scan includes this
        /// entry, so setting the name to its current value also returns false. Entries with a null
        /// BaseObject are skipped.
        /// </summary>
        public bool OnNameChanging(object o)
        {
            var newName = o as string;

            HHBaseObjectArrayLink list = EditorAttributes.DeclarationList["AttributeList"].Value as HHBaseObjectArrayLink;

            foreach (HHBaseObjectLink elt in list)
            {
                if (elt.BaseObject != null && elt.BaseObject["AttributeName"].Value == newName)
                {
                    return false;
                }
            }

            return true;
        }
        public bool OnNameChanged(object o)
        {
            var newName = o as string;

            // Renews the pointer so the next GetAttribute uses the new name.
            UpdateAttributeNamePtr(newName);

            // Description falls back to the name when empty, so it only needs re-raising in that
            // case.
            if (string.IsNullOrEmpty(_Description))
            {
                OnPropertyChanged("Description");
            }
            return true;
        }

        public bool OnDescriptionChanged(object o)
        {
            _Description = o as string;
            // Turns the two-character sequence backslash-n in the stored text into a real line
            // break.
            _Description = _Description.Replace("\\n", "\n");
            OnPropertyChanged("Description");
            OnPropertyChanged("ShortDescription");
            return true;
        }

        public void SetAttributeValue(float v, int index)
        {
            // Writes one component to native under a fresh ANSI copy of the name. The readback
            // that follows is what later updates m_CurrentValuesF through OnNotify.
            Editor.NativeEditor.AsyncInvokeDelegate("SetAttribute", Marshal.StringToHGlobalAnsi(BaseObject["AttributeName"].Value), v, index);
            UpdateCurrentValues();
        }



        /// <summary>
        /// Returns 0 for components beyond m_Dimension. For a two-component attribute, MinF3 and
        /// MaxF3 are therefore both 0, so SliderVisibilityF3 is Hidden. Int fields are cast to int
        /// and then widened to float.
        /// </summary>
        float  GetValueCpntF(string field, int index)
        {
            if (index >= m_Dimension)
            {
                return 0;
            }

            float ret = 0;
            switch (m_Type)
            {
                case Type.Float:
                {
                    if (m_Dimension > 1)
                    {
                        ret = (float)BaseObject[field].Value[index];
                    }
                    else
                    {
                        ret = (float)BaseObject[field].Value;
                    }
                    break;
                }

                case Type.Int:
                {
                    if (m_Dimension > 1)
                    {
                        ret = (int)BaseObject[field].Value[index];
                    }
                    else
                    {
                        ret = (int)BaseObject[field].Value;
                    }
                    break;
                }
            }

            return ret;
        }

        private void OnRemoveAttribute()
        {
            // The delete sits inside a global transaction; afterwards the attribute editor resets
            // all attributes to their current values.
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted " + BaseObject.Name);

            BaseObject.Delete();

            BaseObject.File.ActionManager.InvokeEndLastTransaction();
            EditorAttributes.ResetAttributesToCurrentValues();
        }

        private void OnAddAttribute(AttributeDefinition attr)
        {
            EditorAttributes.AddAttribute(attr);
        }

        enum Type { Float, Int };

        private void OnAttributeSetAsDefault()
        {
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("SetAsDefault", "SetAsDefault changed");

            // The int cast truncates toward zero, so 2.7 stores 2 and -2.7 stores -2. Only the
            // first m_Dimension components are written to the default field.
            if (m_Type == Type.Int)
            {
                int[] iValues = new int[4];

                for (int i = 0; i < 4; i++)
                {
                    iValues[i] = (int)m_CurrentValuesF[i];
                }

                if (m_Dimension > 1)
                {
                    BaseObject[m_ValueString].Value = new HHBaseObjectVector<int>(iValues.Take(m_Dimension).ToList());
                }
                else 
                {
                    BaseObject[m_ValueString].Value = iValues[0];
                }
            }
            else
            {
                if (m_Dimension > 1)
                {
                    BaseObject[m_ValueString].Value = new HHBaseObjectVector<float>(m_CurrentValuesF.Take(m_Dimension).ToList());
                }
                else
                {
                    BaseObject[m_ValueString].Value = m_CurrentValuesF[0];
                }
            }

            CheckIsDefaultValue();
            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        /// <summary>
        /// Components are set from the highest to the lowest. Each setter sends its value to native
        /// and requests a readback, so m_CurrentValuesF keeps its old contents until OnNotify runs.
        /// The property changes raised here may show those old values until _RefreshValues follows.
        /// </summary>
        public override void OnAttributeReset()
        {
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("ResetAttribute", "Reset attributes");

            if (m_Dimension > 3)
            {
                CurrentValueF4 = GetValueCpntF(m_ValueString, 3);
            }

            if (m_Dimension > 2)
            {
                CurrentValueF3 = GetValueCpntF(m_ValueString, 2);
            }

            if (m_Dimension > 1)
            {
                CurrentValueF2 = GetValueCpntF(m_ValueString, 1);
            }

            if (m_Dimension > 0)
            {
                CurrentValueF1 = GetValueCpntF(m_ValueString, 0);
            }

            OnPropertyChanged("CurrentValueF4");
            OnPropertyChanged("CurrentValueF3");
            OnPropertyChanged("CurrentValueF2");
            OnPropertyChanged("CurrentValueF1");

            CheckIsDefaultValue();
            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        bool m_IsDefaultValue = true;
        /// <summary>
        /// Every set rebuilds the reset icon key, even when the value does not change.
        /// </summary>
        bool IsDefaultValue
        {
            get
            {
                return m_IsDefaultValue;
            }

            set
            {
                m_IsDefaultValue = value;
                BuildResetIconKey();
            }
        }
        public void BuildResetIconKey()
        {
            // The key is "Reset_Default" or "Reset_Changed".
            string name = "";
            if (IsDefaultValue)
            {
                name = "Default";
            }
            else
            {
                name = "Changed";
            }

            ResetIcon = "Reset_" + name;
            OnPropertyChanged("ResetIcon");
        }
        public string ResetIcon { get; set; }

        /// <summary>
        /// Exact float comparison of each of the first m_Dimension current components against the
        /// stored default.
        /// </summary>
        Boolean _CheckIsDefaultValue()
        {
            for (int dim = 0; dim < m_Dimension; dim++)
            {
                if (m_CurrentValuesF[dim] != GetValueCpntF(m_ValueString, dim))
                {
                    return false;
                }
            }

            return true;
        }

        public void CheckIsDefaultValue()
        {
            IsDefaultValue = _CheckIsDefaultValue();
        }

        /// <summary>
        /// Moves def, not necessarily this object. Example with [A, B, C] moving C at index 2:
        /// insert at 1 gives [A, C, B, C], then removing index 3 gives [A, C, B]. The first entry
        /// stays put.
        /// </summary>
        protected override void OnVirtualMoveUp(AttributeDefinition def)
        {
            HHBaseObjectFile file = BaseObject.File;
            file.ActionManager.CreateAndRegisterGlobalTransaction("Attribute MoveUp", "MoveUp Attribute");

            HHBaseObjectField field = EditorAttributes.DeclarationList["AttributeList"];
            var arr = field.Value as HHBaseObjectArrayLink;

            int index = 0;
            foreach (HHBaseObjectLink elt in arr)
            {
                if (elt.BaseObject == def.BaseObject)
                {
                    if (index > 0)
                    {
                        arr.Insert(index - 1, elt);
                        arr.RemoveAt(index + 1);
                    }
                    // Breaking right after the list is changed keeps the foreach from advancing
                    // its enumerator over the modified list.
                    break;
                }
                ++index;
            }

            // The modified list is assigned back to the field.
            field.Value = arr;

            file.ActionManager.InvokeEndLastTransaction();
        }

        /// <summary>
        /// Example with [A, B, C] moving A at index 0: insert at 2 gives [A, B, A, C], then
        /// removing index 0 gives [B, A, C]. The last entry stays put.
        /// </summary>
        protected override void OnVirtualMoveDown(AttributeDefinition def)
        {
            HHBaseObjectFile file = BaseObject.File;
            file.ActionManager.CreateAndRegisterGlobalTransaction("Attribute MoveDown", "MoveDown Attribute");

            HHBaseObjectField field = EditorAttributes.DeclarationList["AttributeList"];
            var arr = field.Value as HHBaseObjectArrayLink;

            int index = 0;
            foreach (HHBaseObjectLink elt in arr)
            {
                if (elt.BaseObject == def.BaseObject)
                {
                    if (index < arr.Count - 1)
                    {
                        arr.Insert(index + 2, elt);
                        arr.RemoveAt(index);
                    }
                    break;
                }
                ++index;
            }

            field.Value = arr;

            file.ActionManager.InvokeEndLastTransaction();
        }

        bool m_SettingsVisible = false;
        /// <summary>
        /// Collapsed until OnToggleSettingsVisibility flips m_SettingsVisible.
        /// </summary>
        public System.Windows.Visibility _SettingsVisible
        {
            get
            {
                if (m_SettingsVisible == false)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Constant Visible, though the toggle still raises a change for it.
        /// </summary>
        public System.Windows.Visibility _SlidersVisible
        {
            get
            {
                return Visibility.Visible;
            }
        }

        private void OnToggleSettingsVisibility()
        {
            m_SettingsVisible = !m_SettingsVisible;
            OnPropertyChanged("_SettingsVisible");
            OnPropertyChanged("_SlidersVisible");
        }



        /// <summary>
        /// ParseType yields dimensions 1 to 4, so after construction this is Visible.
        /// </summary>
        public System.Windows.Visibility F1Visibility
        {
            get
            {
                if (m_Dimension > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The getter returns the last native readback. The setter stores nothing locally; it only
        /// sends the value to native.
        /// </summary>
        public float CurrentValueF1
        {
            get
            {
                return m_CurrentValuesF[0];
            }

            set
            {
                SetAttributeValue(value, 0);
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the slider keeps its layout space when min equals max.
        /// </summary>
        public System.Windows.Visibility SliderVisibilityF1
        {
            get
            {
                if (MinF1 == MaxF1)
                {
                    return Visibility.Hidden;
                }

                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Reads component 0 of the active min field, which is the "MinValue" field with the
        /// current type suffix.
        /// </summary>
        public float MinF1
        {
            get
            {
                return GetValueCpntF(m_MinString, 0);
            }
        }

        public float MaxF1
        {
            get
            {
                return GetValueCpntF(m_MaxString, 0);
            }
        }








        /// <summary>
        /// Component rows use Collapsed, so unused components take no space.
        /// </summary>
        public System.Windows.Visibility F2Visibility
        {
            get
            {
                if (m_Dimension > 1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Index 1 of the readback buffer. The setter sends component 1 to native.
        /// </summary>
        public float CurrentValueF2
        {
            get
            {
                return m_CurrentValuesF[1];
            }

            set
            {
                SetAttributeValue(value, 1);
            }
        }

        public System.Windows.Visibility SliderVisibilityF2
        {
            get
            {
                if (MinF2 == MaxF2)
                {
                    return Visibility.Hidden;
                }

                return System.Windows.Visibility.Visible;
            }
        }

        public float MinF2
        {
            get
            {
                return GetValueCpntF(m_MinString, 1);
            }
        }

        public float MaxF2
        {
            get
            {
                return GetValueCpntF(m_MaxString, 1);
            }
        }




        /// <summary>
        /// Shown only for three- and four-component types.
        /// </summary>
        public System.Windows.Visibility F3Visibility
        {
            get
            {
                if (m_Dimension > 2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public float CurrentValueF3
        {
            get
            {
                return m_CurrentValuesF[2];
            }

            set
            {
                SetAttributeValue(value, 2);
            }
        }

        public System.Windows.Visibility SliderVisibilityF3
        {
            get
            {
                if (MinF3 == MaxF3)
                {
                    return Visibility.Hidden;
                }

                return System.Windows.Visibility.Visible;
            }
        }

        public float MinF3
        {
            get
            {
                return GetValueCpntF(m_MinString, 2);
            }
        }

        public float MaxF3
        {
            get
            {
                return GetValueCpntF(m_MaxString, 2);
            }
        }



        /// <summary>
        /// Shown only for four-component types.
        /// </summary>
        public System.Windows.Visibility F4Visibility
        {
            get
            {
                if (m_Dimension > 3)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public float CurrentValueF4
        {
            get
            {
                return m_CurrentValuesF[3];
            }

            set
            {
                SetAttributeValue(value, 3);
            }
        }

        public System.Windows.Visibility SliderVisibilityF4
        {
            get
            {
                if (MinF4 == MaxF4)
                {
                    return Visibility.Hidden;
                }

                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns 0 unless the type has four components, through the index check in GetValueCpntF.
        /// </summary>
        public float MinF4
        {
            get
            {
                return GetValueCpntF(m_MinString, 3);
            }
        }

        public float MaxF4
        {
            get
            {
                return GetValueCpntF(m_MaxString, 3);
            }
        }
    }
}
