/*
 * Holds one editable field of an HHBaseObject as a dynamic bag of named members, with "Value" as
 * the main entry and a set of delegates that read, write, reset and notify on the field's behalf.
 * Writes go through SetNewValue, which runs PreNotifiers and then calls Setter on the PKThread
 * dispatcher, either directly or queued. While such a write is pending, counters keep IsDirty
 * true, and reads of Value wait by pumping dispatcher tasks. UpdateFromSource lowers those
 * counters and then calls Getter, with _RegisterAction set so the current and previous action
 * values are recorded. Static helpers map values to a fixed set of supported types, compare them,
 * and turn them into strings and back using ';' and '|' separators.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Dynamic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace HHTools
{

    public class HHBaseObjectField : DynamicObject, INotifyPropertyChanged
    {
        // If true the action is created even if the variable have a NotSerializable flag
        public bool RegisterActionEvenIfNotSerializable = false;

        /// <summary>
        /// Taken only by DecrementNBFieldValueModifications, around its paired decrements.
        /// </summary>
        private readonly object NBFieldValueModificationsLock = new object();

        /// <summary>
        /// True only while UpdateFromSource runs Getter, or after the first UpdateValueAndAddIFN
        /// call until UpdateFromSource clears it again; UpdateLastActionValue and
        /// UpdateValueAndAddIFN record action values only while it is true.
        /// </summary>
        private bool _RegisterAction;

        /* ************************************************************
         *  Accesseurs de propriétés
         * ************************************************************/
        public string Name { get; set; }
        /* MAIN categorie */
        public string Category { get; set; }
        // Profile permet d'ajouter une sous categorie à la categorie principale ( ex: Group|label)
        // ou de creer une nouvelle categorie principale sans sous categorie ( ex: XPS )
        // XPS
        // GamePlay|Parts ( -> main category Gameplay sub category parts )
        public string Profile { get; set; }

        // Permet d'afficher certains éléments dans des TreeView de manière groupé par leur categorie puis leur profile
        public string Description { get; set; }

        /* Permet de gérer les valeurs max & min pour les NumericUpDown & Sliders (Float)*/
        public object MinMax { get; set; }
        /* If it's nox or dynamic: you can change value, type, delete */
        public EHHBaseObjectFieldCaracs Caracs { get; set; }
        /* Variable is a GTT */
        public bool IsGTT { get; set; }
        /// <summary>
        /// IsLinked and IsLinkedWithout read Value as an HHBaseObjectArrayLink when IsArray is set
        /// and as an HHBaseObjectLink otherwise, so the stored value must match that flag.
        /// </summary>
        public bool IsLink { get; set; }
        public bool IsLinkOutput { get; set; }
        public bool ForceNextSetNewValueIfIsValueEquals { get; set; }
        /// <summary>
        /// Assigned only by UpdateType, and null when the value is null or of an unlisted type;
        /// GetCloneValue and FGetValue pass it to Activator.CreateInstance for non-native values,
        /// so it must be set before those values are read.
        /// </summary>
        public Type ValueType { get; private set; }
        public bool IsNativeType { get; set; }
        public bool IsArray { get; set; }
        public uint FieldID { get; set; }

        // Parent node
        public HHBaseObject ParentObject { get; set; }

        // Reset value
        public Func<HHBaseObjectField, bool> ResetValue { get; set; }
        // Set value
        public Action<HHBaseObjectField, object> Setter { get; set; }
        // Get value from source
        public Func<HHBaseObjectField, bool> Getter { get; set; }
        // Set value from source
        public Func<object, bool> PreNotifiers { get; set; }
        // Notify source of value change
        public Func<object, bool> Notifiers { get; set; }
        // Gère l'affichage du composant
        public Action<EHHBaseObjectFieldVisibility> VisibilityUpdaters { get; set; }

        /// <summary>
        /// Exact type match only; a subclass of ValueType gives false.
        /// </summary>
        public bool IsTypeOf(Type otherType)
        {
            if (ValueType == otherType)
                return true;

            return false;
        }

        /// <summary>
        /// Maps a value to one of a fixed list of supported types; null, and any unlisted type such
        /// as double or List&lt;int&gt;, give null.
        /// </summary>
        public static Type GetValueType(dynamic v)
        {
            Type valueType = null;

            if (v == null)
                return valueType;

            if (v is float)
                valueType = typeof(float);
            else if (v is int)
                valueType = typeof(int);
            else if (v is uint)
                valueType = typeof(uint);
            else if (v is bool)
                valueType = typeof(bool);
            else if (v is string)
                valueType = typeof(string);
            else if (v is HHBaseObjectLink)
                valueType = typeof(HHBaseObjectLink);
            else if (v is HHBaseObjectOutLink)
                valueType = typeof(HHBaseObjectOutLink);

            else if (v is HHBaseObjectVector<int>)
                valueType = typeof(HHBaseObjectVector<int>);
            else if (v is HHBaseObjectVector<uint>)
                valueType = typeof(HHBaseObjectVector<uint>);
            else if (v is HHBaseObjectVector<float>)
                valueType = typeof(HHBaseObjectVector<float>);
            else if (v is HHBaseObjectVector<string>)
                valueType = typeof(HHBaseObjectVector<string>);

            else if (v is HHBaseObjectVector<HHBaseObjectVector<int>>)
                valueType = typeof(HHBaseObjectVector<HHBaseObjectVector<int>>);
            else if (v is HHBaseObjectVector<HHBaseObjectVector<uint>>)
                valueType = typeof(HHBaseObjectVector<HHBaseObjectVector<uint>>);
            else if (v is HHBaseObjectVector<HHBaseObjectVector<float>>)
                valueType = typeof(HHBaseObjectVector<HHBaseObjectVector<float>>);

            else if (v is HHBaseObjectArrayLink)
                valueType = typeof(HHBaseObjectArrayLink);

            return valueType;
        }

        /// <summary>
        /// Only float, int, uint, bool and string count as native here; double or long give false.
        /// </summary>
        public static bool IsValueNativeType(dynamic v)
        {
            if (v is float || v is int || v is uint || v is bool || v is string)
                return true;

            return false;
        }

        public static bool IsValueNativeType(Type t)
        {
            if (t == typeof(float) || t == typeof(int) || t == typeof(uint) || t == typeof(bool) || t == typeof(string))
                return true;

            return false;
        }

        /// <summary>
        /// Reads the raw stored entry through the indexer, so it neither waits nor clones, and it
        /// throws KeyNotFoundException if "Value" has not been added yet.
        /// </summary>
        public void UpdateType()
        {
            dynamic v = this["Value"];

            IsNativeType = HHBaseObjectField.IsValueNativeType(v);
            ValueType = HHBaseObjectField.GetValueType(v);
        }

        /// <summary>
        /// Reading Value waits for pending modifications and works on a copy.
        /// </summary>
        public bool IsLinked()
        {
            if (!IsLink)
                return false;

            if (IsArray)
            {
                // An array link counts as linked once it holds at least one link, whatever their
                // targets.
                HHBaseObjectArrayLink l = Value;
                if (l.Count > 0)
                    return true;

                return false;
            }
            else
            {
                // A single link counts as linked when its TargetPath is non-empty.
                HHBaseObjectLink l = Value;
                if (!string.IsNullOrEmpty(l.TargetPath))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when at least one link points to a BaseObject that does not appear in excludeLinks;
        /// output links never count. Example: links to A and B with excludeLinks [A] finds B
        /// unmatched and returns true, while excludeLinks [A, B] returns false.
        /// </summary>
        public bool IsLinkedWithout(HHBaseObjectArrayLink excludeLinks)
        {
            if (!IsLink || IsLinkOutput)
                return false;

            if (IsArray)
            {
                HHBaseObjectArrayLink l = Value;

                foreach(HHBaseObjectLink ll in l)
                {
                    // z counts how many excluded links share this link's BaseObject; zero means
                    // the link survives the exclusion.
                    int z = 0;
                    excludeLinks.ForEach(lll =>
                    {
                        if (lll.BaseObject == ll.BaseObject)
                            z++;
                    });
                    if (z == 0)
                        return true;
                }

                return false;
            }
            else
            {
                HHBaseObjectLink l1 = Value;
                if (!string.IsNullOrEmpty(l1.TargetPath))
                {
                    // Same test for a single link, applied only when it has a target.
                    int z = 0;
                    excludeLinks.ForEach(ll =>
                    {
                        if (ll.BaseObject == l1.BaseObject)
                            z++;
                    });
                    if (z == 0)
                        return true;
                }
            }

            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by NotifyAndUpdateVisibility for both "Value" and "StringValue", so any binding
        /// on either refreshes.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        // Checkbox
        public object DefaultValue { get; set; }
        /// <summary>
        /// Uses IsValueEquals, so vectors compare element by element, while values of types it does
        /// not handle read as not default even when identical.
        /// </summary>
        public bool IsDefaultValue
        {
            get
            {
                return IsValueEquals(DefaultValue, Value);
            }
        }
        // Notifiers
        public EHHBaseObjectFieldVisibility Visibility { get; set; }
        /// <summary>
        /// Does nothing and returns false while the parent is destroyed or a modification is
        /// pending; otherwise it passes the raw stored value (not a copy) to Notifiers, raises
        /// change events and asks the parent to recompute visibility.
        /// </summary>
        public bool NotifyAndUpdateVisibility(bool notify)
        {
            if (!ParentObject.IsDestroyed && !IsDirty)
            {
                if (notify && Notifiers != null)
                    Notifiers(_Fields["Value"]);

                OnPropertyChanged("Value");
                OnPropertyChanged("StringValue");

                ParentObject.UpdateVisibility();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Assigning LastActionValue raises the old-value counter and the decrement below lowers it
        /// again, so the net count is unchanged; non-native values are copied through their
        /// ValueType constructor.
        /// </summary>
        public bool QuickUpdate(dynamic oldV)
        {
            if (IsNativeType)
                LastActionValue = oldV;
            else
                LastActionValue = Activator.CreateInstance(ValueType, oldV);

            DecrementNBFieldOldValueModificationsIFP();

            return true;
        }

        // Vector comparaison
        public static bool IsValueEquals<T>(HHBaseObjectVector<T> v0, HHBaseObjectVector<T> v1)
        {
            // Element-wise comparison with Equals; lists of different lengths are unequal without
            // checking elements. Example: [1,2] vs [1,2] gives true, [1,2] vs [1,2,3] gives false.
            HHBaseObjectVector<T> V0 = v0;
            HHBaseObjectVector<T> V1 = v1;
            if (V0.Count == V1.Count)
            {
                for (int i = 0; i < V0.Count; i++)
                {
                    if (!V0[i].Equals(V1[i]))
                        return false;
                }
                return true;
            }

            return false;
        }

        // Compare two value
        public static bool IsValueEquals(dynamic v0, dynamic v1)
        {
            // Both types come from GetValueType, so two nulls give matching null types, fall
            // through every branch and compare as unequal.
            Type t0 = GetValueType(v0);
            Type t1 = GetValueType(v1);
            if (t0 != t1)
                return false;

            // Nested vectors and HHBaseObjectOutLink are not handled below and fall through to
            // false, even for identical values.
            if (t0 == typeof(HHBaseObjectVector<float>))
                return IsValueEquals<float>(v0,v1);
            else if (t0 == typeof(HHBaseObjectVector<int>))
                return IsValueEquals<int>(v0, v1);
            else if(t0 == typeof(HHBaseObjectVector<uint>))
                return IsValueEquals<uint>(v0, v1);
            else if (t0 == typeof(HHBaseObjectVector<string>))
                return IsValueEquals<string>(v0, v1);
            else if (t0 == typeof(HHBaseObjectLink))
                return v0.TargetPath == v1.TargetPath;
            else if (t0 == typeof(HHBaseObjectArrayLink))
            {
                // Array links match only when every position has the same TargetPath, so the same
                // links in a different order compare unequal.
                if (v0.Count == v1.Count)
                {
                    for (int i = 0; i < v0.Count; i++)
                    {
                        if (v0[i].TargetPath != v1[i].TargetPath)
                            return false;
                    }

                    return true;
                }
                return false;
            }
            else if (IsValueNativeType(t0))
                return v0 == v1;

            return false;
        }

        /// <summary>
        /// Clears one local and one global pending-modification mark before running Getter, so
        /// IsDirty can drop; _RegisterAction is raised only for the duration of Getter and reset on
        /// both exits.
        /// </summary>
        public bool UpdateFromSource(bool registerAction)
        {
            _RegisterAction = registerAction;

            DecrementNBFieldValueModificationsLocal();
            DecrementNBFieldValueModificationsIFP();

            // A destroyed parent or a missing Getter returns false without reading anything.
            if (ParentObject.IsDestroyed || Getter == null)
            {
                _RegisterAction = false;
                return false;
            }

            bool retValue = Getter(this);

            _RegisterAction = false;

            return retValue;
        }

        /// <summary>
        /// Compares the cached display strings rather than the values, so two floats whose text
        /// matches are equal, and for GTT fields this compares the chosen labels.
        /// </summary>
        public bool ValueEquals(HHBaseObjectField other)
        {
            if (ValueType != other.ValueType)
                return false;

            if (StringValue != other.StringValue)
                return false;

            return true;
        }

        /// <summary>
        /// Counts pending writes of LastActionValue; its setter waits until this reaches zero
        /// before writing.
        /// </summary>
        private int NBFieldOldValueModifications = 0;
        /// <summary>
        /// Counts modifications tracked globally; FGetValue waits only on this one, while IsDirty
        /// checks it together with the local count.
        /// </summary>
        private int NBFieldValueModifications = 0;
        /// <summary>
        /// Counts writes started by SetNewValue that have not yet been settled by UpdateFromSource.
        /// </summary>
        private int NBFieldValueModificationsLocal = 0;
        public void IncrementNBFieldOldValueModifications()
        {
            Interlocked.Increment(ref NBFieldOldValueModifications);
        }

        /// <summary>
        /// Decrements only if the counter is positive when checked.
        /// </summary>
        public void DecrementNBFieldOldValueModificationsIFP()
        {
            if (NBFieldOldValueModifications > 0)
                Interlocked.Decrement(ref NBFieldOldValueModifications);
        }

        // Field value modification
        public int GetNBFieldValueModifications()
        {
            return NBFieldValueModifications;
        }

        /// <summary>
        /// Calls the unconditional decrement until the count reaches zero, so a count of 3 also
        /// lowers ActionsRunning three times.
        /// </summary>
        public void ResetNBFieldValueModification()
        {
            while (GetNBFieldValueModifications() > 0)
                DecrementNBFieldValueModifications();
        }

        /// <summary>
        /// Each tracked modification is counted in the shared ActionsRunning counter as well as in
        /// this field.
        /// </summary>
        public void IncrementNBFieldValueModifications()
        {
            ActionsRunning.IncrementInterlocked();
            Interlocked.Increment(ref NBFieldValueModifications);
        }

        public void IncrementNBFieldValueModificationsLocal()
        {
            ActionsRunning.IncrementInterlocked();
            Interlocked.Increment(ref NBFieldValueModificationsLocal);
        }

        /// <summary>
        /// ActionsRunning is lowered only together with a positive local count, keeping the two in
        /// step.
        /// </summary>
        public void DecrementNBFieldValueModificationsLocal()
        {
            if (NBFieldValueModificationsLocal > 0)
            {
                ActionsRunning.DecrementInterlocked();
                Interlocked.Decrement(ref NBFieldValueModificationsLocal);
            }
        }

        /// <summary>
        /// Lowers both counters unconditionally, holding NBFieldValueModificationsLock.
        /// </summary>
        public void DecrementNBFieldValueModifications()
        {
            lock (NBFieldValueModificationsLock)
            {
                ActionsRunning.DecrementInterlocked();
                Interlocked.Decrement(ref NBFieldValueModifications);
            }
        }

        /// <summary>
        /// ActionsRunning uses its own positive-only decrement, regardless of whether this field's
        /// counter is positive.
        /// </summary>
        public void DecrementNBFieldValueModificationsIFP()
        {
            ActionsRunning.DecrementInterlockedIFP();
            if (NBFieldValueModifications > 0)
            {
                Interlocked.Decrement(ref NBFieldValueModifications);
            }
        }

        /// <summary>
        /// Pumps queued dispatcher tasks so that pending Setter calls queued on the PKThread can
        /// run, yielding the thread on each pass.
        /// </summary>
        public void Wait()
        {
            while (IsDirty)
            {
                ThreadDispatcher.ProcessDispatcherPendingTasks();
                Thread.Sleep(0);
            }
        }
        /// <summary>
        /// Waits only on the global counter and only yields instead of pumping the dispatcher, then
        /// returns the stored value or a new instance built from it.
        /// </summary>
        public dynamic FGetValue()
        {
            while (GetNBFieldValueModifications() > 0)
            {
                Thread.Sleep(0);
            }

            dynamic retValue = _Fields["Value"];

            if (IsNativeType)
                return retValue;

            return Activator.CreateInstance(ValueType, retValue);
        }

        public bool IsDirty
        {
            get
            {
                return GetNBFieldValueModifications() > 0 || NBFieldValueModificationsLocal > 0;
            }
        }

        /* *********
         *  Value
         * ********* */
        public dynamic GetCloneValue(dynamic v)
        {
            // Native values are returned as they are; any other value is rebuilt through the
            // ValueType constructor that takes the original, so callers cannot change the stored
            // object.
            if(IsNativeType)
                return v;

            return Activator.CreateInstance(ValueType, v);
        }

        /// <summary>
        /// The getter loops, pumping dispatcher tasks, until no modification is pending, then
        /// returns a copy; the setter goes through SetNewValue, so it can be vetoed or queued.
        /// </summary>
        public dynamic Value
        {
            get
            {
                while (IsDirty)
                {
                    ThreadDispatcher.ProcessDispatcherPendingTasks();
                }

                return GetCloneValue(_Fields["Value"]);
            }
            set
            {
                SetNewValue(value);
            }
        }

        /// <summary>
        /// The value before the latest recorded change.
        /// </summary>
        public dynamic _LastActionValue;
        /// <summary>
        /// The latest value recorded while _RegisterAction is true, or on first add or a slider
        /// update.
        /// </summary>
        public dynamic _ActionValue;

        /// <summary>
        /// Always consumes one pending old-value write but stores the value only when actions are
        /// being registered.
        /// </summary>
        public void UpdateLastActionValue(dynamic value)
        {
            DecrementNBFieldOldValueModificationsIFP();

            if (_RegisterAction)
                _LastActionValue = value;
        }

        public dynamic LastActionValue
        {
            get
            {
                return _LastActionValue;
            }
            set
            {
                // Waits for the previous old-value write to be consumed, then marks this one
                // pending; UpdateLastActionValue or QuickUpdate lowers the count again.
                while(NBFieldOldValueModifications > 0)
                    ThreadDispatcher.ProcessDispatcherPendingTasks();

                IncrementNBFieldOldValueModifications();
                _LastActionValue = value;
            }
        }

        /// <summary>
        /// Joins items with ';'; for example [1,2,3] gives "1;2;3" and an empty list gives "".
        /// </summary>
        public static string GetStringValue<T>(List<T> values)
        {
            string tValues = "";

            bool first = true;
            foreach (T v in values)
            {
                if (first)
                    first = false;
                else
                    tValues += ";";

                tValues += v.ToString();
            }

            return tValues;
        }

        /// <summary>
        /// Joins groups with '|' and their items with ';'; for example [[1,2],[3]] gives "1;2|3".
        /// </summary>
        public static string GetStringValueArray<T>(HHBaseObjectVector<List<T>> values)
        {
            string tValues = "";

            bool first = true;
            foreach (List<T> v in values)
            {
                if (first)
                    first = false;
                else
                    tValues += "|";

                tValues += GetStringValue(v);
            }

            return tValues;
        }

        /// <summary>
        /// Strings are returned unchanged, natives go through Convert.ToString with the current
        /// culture, and the other supported types rely on their own ToString; null or unlisted
        /// types give null.
        /// </summary>
        public static string GetStringValue(dynamic v)
        {
            Type valueType = HHBaseObjectField.GetValueType(v);

            if (valueType == typeof(string))
                return v;
            else if (HHBaseObjectField.IsValueNativeType(v))
                return Convert.ToString(v);
            else if (valueType == typeof(HHBaseObjectVector<float>))
                return v.ToString();
            else if (valueType == typeof(HHBaseObjectVector<int>))
                return v.ToString();
            else if (valueType == typeof(HHBaseObjectVector<uint>))
                return v.ToString();
            else if (valueType == typeof(HHBaseObjectVector<string>))
                return v.ToString();
            else if (valueType == typeof(HHBaseObjectLink))
                return v.ToString();
            else if (valueType == typeof(HHBaseObjectOutLink))
                return v.ToString();
            else if (valueType == typeof(HHBaseObjectVector<HHBaseObjectVector<int>>))
                return v.ToString();
            else if (valueType == typeof(HHBaseObjectVector<HHBaseObjectVector<uint>>))
                return v.ToString();
            else if (valueType == typeof(HHBaseObjectVector<HHBaseObjectVector<float>>))
                return v.ToString();
            else if (valueType == typeof(HHBaseObjectArrayLink))
                return v.ToString();

            return null;
        }

        public dynamic GetValueFromString(string str)
        {
            // The type comes from the current Value, which waits and clones; when Value is null
            // the type is null and the result is null.
            return GetValueFromString(str, GetValueType(Value));
        }

        /// <summary>
        /// Each ';' segment is parsed as T, so "1;2" gives [1,2], while an empty string for int
        /// gives one empty segment that makes int.Parse throw FormatException.
        /// </summary>
        public static List<T> GetValueFromString<T>(string str)
        {
            List<T> values = new List<T>();
            string[] tmpValues = str.Split(';');
            foreach (string v in tmpValues)
            {
                values.Add((T)GetNativeTypeValueFromString(v, typeof(T)) );
            }
            return values;
        }

        public static HHBaseObjectArrayLink GetHHBaseObjectArrayLinkFromString(string str)
        {
            HHBaseObjectArrayLink links = new HHBaseObjectArrayLink();

            string[] tmpValues = str.Split(';');
            foreach (string v in tmpValues)
            {
                // Empty segments are skipped, so "" gives an empty array and "a;;b" gives two
                // links.
                if(!string.IsNullOrEmpty(v))
                    links.Add(new HHBaseObjectLink(v));
            }

            return links;
        }

        /// <summary>
        /// Splits on '|' first and then on ';', so "1;2|3" gives [[1,2],[3]].
        /// </summary>
        public static List<List<T>> GetValueFromStringArray<T>(string str)
        {
            List<List<T>> values = new List<List<T>>();
            string[] tmpValues = str.Split('|');
            foreach (string v in tmpValues)
            {
                values.Add(GetValueFromString<T>(v));
            }
            return values;
        }

        /// <summary>
        /// float.Parse uses the current culture; any type not listed gets the string back
        /// unchanged.
        /// </summary>
        public static dynamic GetNativeTypeValueFromString(string str, Type type)
        {
            if (type == typeof(float) )
                return float.Parse(str);
            else if(type == typeof(int))
                return int.Parse(str);
            else if (type == typeof(uint))
                return uint.Parse(str);
            else if (type == typeof(bool))
                return bool.Parse(str);

            return str;
        }

        /// <summary>
        /// Mirrors GetStringValue type by type; an unlisted type gives null.
        /// </summary>
        public static dynamic GetValueFromString(string str, Type type)
        {
            if (type == typeof(string))
                return str;
            else if (IsValueNativeType(type))
                return GetNativeTypeValueFromString(str, type);
            else if (type == typeof(HHBaseObjectVector<float>))
                return HHBaseObjectVector<float>.ParseList(str);
            else if (type == typeof(HHBaseObjectVector<int>))
                return HHBaseObjectVector<int>.ParseList(str);
            else if (type == typeof(HHBaseObjectVector<uint>))
                return HHBaseObjectVector<uint>.ParseList(str);
            else if (type == typeof(HHBaseObjectVector<string>))
                return HHBaseObjectVector<string>.ParseList(str);
            else if (type == typeof(HHBaseObjectLink))
                return new HHBaseObjectLink(str);
            else if (type == typeof(HHBaseObjectOutLink))
                return new HHBaseObjectOutLink(str);
            else if (type == typeof(HHBaseObjectVector<HHBaseObjectVector<int>>))
                return HHBaseObjectVector<HHBaseObjectVector<int>>.ParseArray(str);
            else if (type == typeof(HHBaseObjectVector<HHBaseObjectVector<uint>>))
                return HHBaseObjectVector<HHBaseObjectVector<uint>>.ParseArray(str);
            else if (type == typeof(HHBaseObjectVector<HHBaseObjectVector<float>>))
                return HHBaseObjectVector<HHBaseObjectVector<float>>.ParseArray(str);
            else if (type == typeof(HHBaseObjectArrayLink))
                return GetHHBaseObjectArrayLinkFromString(str);

            return null;
        }

        /* *********
         *  Value
         * ********* */

        /// <summary>
        /// Value
        /// </summary>
        public string StringValue
        {
            get
            {
                // Returns the cached text from UpdateStringValue, not a fresh conversion of Value.
                return _StringValue;
            }
            set
            {
                // For GTT fields the text is a label and the stored value is its index; with
                // GTTValues ["Low","High"], "High" sets the value to 1, and a label that does not
                // match sets nothing.
                if(IsGTT)
                {
                    dynamic v = _Fields["GTTValues"];
                    int i = 0;
                    foreach(dynamic vv in v)
                    {
                        if(vv == value)
                        {
                            SetNewValue(i);
                            break;
                        }
                        i++;
                    }
                }
                else
                {
                    SetNewValue(this.GetValueFromString(value));
                }
            }
        }

        /// <summary>
        /// Unless the action manager is discarding actions, waits for earlier writes to settle
        /// first. The local mark added here keeps IsDirty true until UpdateFromSource clears it, so
        /// Value reads block until then; the result is true even when Setter is only queued.
        /// </summary>
        public bool SetNewValue(dynamic newValue)
        {
            if (HHActions.ActionManager.DiscardActionInterlocked <= 0)
            {
                while (IsDirty)
                {
                    ThreadDispatcher.ProcessDispatcherPendingTasks();
                }
            }

            // A veto raises "Value" changed so bindings show the unchanged value again, and
            // returns false without touching the counters.
            if (PreNotifiers != null && !PreNotifiers(newValue) )
            {
                OnPropertyChanged("Value");
                return false;
            }

            IncrementNBFieldValueModificationsLocal();
            // Setter runs inline on the PKThread; from any other thread it is queued with
            // BeginInvoke and runs later.
            if (DispatcherHelper.PKThread.CheckAccess())
            {
                Setter(this, newValue);
            }
            else
            {
                DispatcherHelper.PKThread.BeginInvoke(Setter, this, newValue);
            }
            return true;
        }

        /// <summary>
        /// Same thread dispatch as SetNewValue but without touching the counters; it always returns
        /// true.
        /// </summary>
        public bool OnResetValue()
        {
            if (DispatcherHelper.PKThread.CheckAccess())
            {
                ResetValue(this);
            }
            else
            {
                DispatcherHelper.PKThread.BeginInvoke(ResetValue, this);
            }

            return true;
        }

        /// <summary>
        /// Returns the raw stored member without waiting or cloning; a missing name throws
        /// KeyNotFoundException.
        /// </summary>
        public dynamic this[string fieldName]
        {
            get
            {
                return _Fields[fieldName];
            }
        }

        private string _StringValue;
        /// <summary>
        /// For GTT fields the value is an index into GTTValues, so 1 with ["Low","High"] caches
        /// "High".
        /// </summary>
        protected void UpdateStringValue(dynamic value)
        {
            if (IsGTT)
            {
                dynamic v = _Fields["GTTValues"];
                _StringValue = Convert.ToString( v[(int)value] );
            }
            else
                _StringValue = Convert.ToString(value);
        }
       
        #region Property

        /// <summary>
        /// The first call adds "Value", records it as both the action value and the last action
        /// value, and leaves _RegisterAction set. Later calls replace the stored value and move the
        /// previous action value into LastActionValue when registering.
        /// </summary>
        public void UpdateValueAndAddIFN(dynamic value)
        {
            string fieldName = "Value";
            if (!_Fields.ContainsKey(fieldName))
            {
                _Fields.Add(fieldName, value);
                UpdateStringValue(value);

                _RegisterAction = true;
                _ActionValue = value;
                UpdateLastActionValue(value);
            }
            else
            {
                // The copy must be taken before _ActionValue is overwritten below, or the previous
                // value would be lost.
                dynamic oldV = GetCloneValue(_ActionValue);

                _Fields[fieldName] = value;

                if (_RegisterAction)
                   _ActionValue = value;

                UpdateStringValue(value);

                UpdateLastActionValue(oldV);
            }
        }

        /// <summary>
        /// Always updates _ActionValue, and assigns LastActionValue through the property, which
        /// waits for and raises the old-value counter, so LastActionValue ends up as the new value
        /// itself.
        /// </summary>
        public void UpdateValueAndAddIFNSDlider(dynamic value)
        {
            string fieldName = "Value";
            _Fields[fieldName] = value;

            _ActionValue = value;

            UpdateStringValue(value);

            LastActionValue = value;
        }

        #endregion

        #region Method

        /// <summary>
        /// An existing name keeps its first value.
        /// </summary>
        public void AddMember(string name, dynamic value)
        {
            if (!_Fields.ContainsKey(name))
                _Fields.Add(name, value);
        }

        /// <summary>
        /// A dynamic assignment to Value goes through SetNewValue when a Setter exists and is also
        /// written straight into the store. Any name is accepted and added or replaced.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, dynamic value)
        {
            if (Setter != null && binder.Name == "Value")
            {
                SetNewValue(value);
            }

            if (!_Fields.ContainsKey(binder.Name))
                _Fields.Add(binder.Name, value);
            else _Fields[binder.Name] = value;

            return true;
        }

        /// <summary>
        /// Unknown names go to the base DynamicObject, which reports failure, so the dynamic call
        /// site throws.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out dynamic result)
        {
            if (_Fields.ContainsKey(binder.Name))
            {
                result = _Fields[binder.Name];
                return true;
            }

            return base.TryGetMember(binder, out result);
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, dynamic[] args, out dynamic result)
        {
            // A stored delegate can be called like a method, with the call's arguments passed
            // through DynamicInvoke.
            if (_Fields.ContainsKey(binder.Name) && _Fields[binder.Name] is Delegate)
            {
                result = (_Fields[binder.Name] as Delegate).DynamicInvoke(args);
                return true;
            }

            return base.TryInvokeMember(binder, args, out result);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _Fields.Keys;
        }

        #endregion

        #region Private

        /// <summary>
        /// Backing store for every dynamic member; this class itself reads the "Value" and
        /// "GTTValues" entries.
        /// </summary>
        private Dictionary<string, dynamic> _Fields = new Dictionary<string, dynamic>();

        #endregion
    }
}
