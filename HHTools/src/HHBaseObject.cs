/*
 * Dynamic, bindable wrapper for one object whose real work is done by back-end delegates assigned
 * from outside. Setters for Name, FullName, Position and MinificationMode store nothing; they call
 * those delegates. The back end later confirms through SetCacheKey, UpdatePositionAndNotify and
 * UpdateMinificationModeFromSource, which update cached state and raise PropertyChanged. Fields
 * and native delegates live in two name-keyed dictionaries reached by dynamic member access.
 * Delegate calls run directly off the UI thread and go through the PK dispatcher when made from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.IO;
using HHTools.Utils;
using System.Reflection;
using HHTools.Editors;

namespace HHTools
{
    public class HHBaseObject : DynamicObject, INotifyPropertyChanged
    {
        public string _NetworkFullName;
        /// <summary>
        /// Starts as Normal, so a new object reads as expanded; only
        /// UpdateMinificationModeFromSource changes it.
        /// </summary>
        EMinificationMode _MinificationMode = EMinificationMode.Normal;
        public EMinificationMode _NetworkMinificationMode;
        public Point _NetworkPosition;
        /// <summary>
        /// Backing value for Position; written only by UpdatePositionAndNotify, never by the
        /// Position setter.
        /// </summary>
        private Point _Position;

        /// <summary>
        /// Two-state view of a three-valued mode: only Normal counts as expanded, so Maximized
        /// reads false. Setting goes through MinificationMode, so the change shows only after the
        /// back end confirms it.
        /// </summary>
        public bool IsExpanded
        { 
            get
            {
                return MinificationMode == EMinificationMode.Normal;
            }

            set
            {
                if(value) MinificationMode = EMinificationMode.Normal;
                else MinificationMode = EMinificationMode.Minimized;
            }
        }

        /// <summary>
        /// COMMANDS
        /// </summary>
        public DelegateCommand DeleteCommand { get; set; }

        /// <summary>
        /// PROPERTIES
        /// </summary>
        public bool IsDestroyed { get; private set; }
        public bool IsDestroying { get; set; }
        
        /// <summary>
        /// Field objects keyed by name; AddField keeps the first field added under a name, while
        /// dynamic assignment replaces it.
        /// </summary>
        private Dictionary<string,HHBaseObjectField> _Fields = new Dictionary<string, HHBaseObjectField>();
        /// <summary>
        /// Native delegates keyed by name, each with its function address; the first registration
        /// for a name is kept.
        /// </summary>
        private Dictionary<string, DelegateDef> _Delegates = new Dictionary<string, DelegateDef>();

        /// <summary>
        /// Pairs a managed delegate with its delegate type and native address; DirectInvoker uses
        /// Owner.Method, DelegateType and Addr together to make the call.
        /// </summary>
        public class DelegateDef
        {
            public System.Delegate Owner;
            public Type DelegateType;
            public IntPtr Addr;

            public DelegateDef(System.Delegate d, Type t, IntPtr addr)
            {
                Owner = d;
                DelegateType = t;
                Addr = addr;
            }
        }

        /// <summary>
        /// EVENTS
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged synchronously on whatever thread calls it.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {            
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Action PositionChanged { get; set; }

        /// <summary>
        /// Called by SetCacheKey after a confirmed name change; its bool result is ignored here.
        /// </summary>
        public Func<HHBaseObject, bool> Notifiers { get; set; }
        /// <summary>
        /// Called by OnDestroyed before IsDestroyed becomes true.
        /// </summary>
        public Action DeathNotifiers { get; set; }

        /// <summary>
        /// CACHED INFOS
        /// </summary>
        public ulong GUID { get; set; }
        public bool IsAutoBuiltName { get; set; }
        public string CachedKey { get; set; }
        /// <summary>
        /// Count of renames requested through the Name setter and not yet confirmed by SetCacheKey;
        /// the Name and FullName getters wait while it is above zero.
        /// </summary>
        public int NBNotificationNameChanges = 0;

        /// <summary>
        /// SET CACHED INFOS
        /// </summary>
        public void SetCacheKey(string newName)
        {
            // Back-end confirmation of a name: stores the key, clears the pending-rename count and
            // notifies listeners.
            CachedKey = newName;
            // One confirmation clears every pending rename. For example, two Name sets still in
            // flight bring the counter from 2 to 0 here.
            while(NBNotificationNameChanges > 0)
                Interlocked.Decrement(ref NBNotificationNameChanges);

            OnPropertyChanged("Name");
            OnPropertyChanged("FullName");
            OnPropertyChanged("IsAutoBuiltName");
            // Runs after the property notifications, so Notifiers handlers see the updated
            // CachedKey.
            if (Notifiers != null) Notifiers(this);                    
        }

        /// <summary>
        /// PROPERTIES
        /// </summary>
        
        public string FullName
        {
            get
            {
                // Waits out pending renames so the value reflects the last Name set; the loop
                // keeps pumping until SetCacheKey runs.
                while (NBNotificationNameChanges > 0)
                    ThreadDispatcher.ProcessDispatcherPendingTasks();

                return CachedKey;               
            }

            set
            {
                if (Path.GetFileName(CachedKey) != value)
                {
                    // Unlike the Name setter, this does not raise the pending-rename count, so
                    // getters do not wait for this rename to be confirmed.
                    RenameFullName(this, value);
                }
            }
        }

        public string Name
        {
            get
            {
                while (NBNotificationNameChanges > 0)
                    ThreadDispatcher.ProcessDispatcherPendingTasks();

                // Name is the last path segment of the cached key, e.g. a key of Scene\Lights\Key
                // gives Key.
                return Path.GetFileName(CachedKey);
            }

            set
            {
                if (Path.GetFileName(CachedKey) != value)
                {                   
                    // Raised before calling Rename, so a getter running during or after the call
                    // waits for SetCacheKey instead of returning the old name.
                    Interlocked.Increment(ref NBNotificationNameChanges);    
                    Rename(this, value);               
                }
            }
        }

        /// <summary>
        /// CTOR
        /// </summary>
        public HHBaseObject()
        {
            // DeleteCommand forwards to Delete, so AsyncDeleteObject must be assigned before the
            // command runs.
            DeleteCommand = new DelegateCommand(this.Delete);
            IsDestroyed = false;
            // Both handler lists start empty, so IsTypeOf and IsInheritedFrom can be called before
            // any handler is attached.
            ChildClassHandlers = new List<HHBaseObjectHandler>();
            BaseClassHandlers = new List<HHBaseObjectHandler>();
        }

        /// <summary>
        /// NOTIFIERS
        /// </summary>
        public void OnDestroyed()
        {
            // Death listeners run while IsDestroyed is still false.
            if (DeathNotifiers != null) DeathNotifiers();
            IsDestroyed = true;
        }

        public void UpdatePositionAndNotify(Point newPt)
        {            
            // Back-end callback for a confirmed move: stores the point, then raises
            // PropertyChanged and PositionChanged.
            _Position = newPt;
            OnPropertyChanged("Position");
            if (PositionChanged != null) PositionChanged();
        }
        
        /// <summary>
        /// PROPERTIES
        /// </summary>
        public Point Position
        {
            get
            {
                return _Position;
            }

            set
            {
                // Only requests the move; Position keeps returning the old point until
                // UpdatePositionAndNotify is called.
                AsyncSetBaseObjectPosition(this, value);
            }
        }

        public void UpdateMinificationModeFromSource(EMinificationMode mode)
        {
            // An equal mode is ignored, so repeated reports of the same mode raise no
            // notifications.
            if (_MinificationMode != mode)
            {
                _MinificationMode = mode;
                OnPropertyChanged("MinificationMode");
                // IsExpanded is announced as well because its value comes from the mode.
                OnPropertyChanged("IsExpanded");
                // MinificationNotifier receives the new mode after the bindable properties have
                // been notified.
                if (MinificationNotifier != null) MinificationNotifier(_MinificationMode);
            }
        }

        public EMinificationMode MinificationMode
        {
            get
            {
                return _MinificationMode;
            }

            set
            {
                // Only requests the change; the getter returns the old mode until
                // UpdateMinificationModeFromSource confirms it.
                AsyncSetMinificationMode(this, value);
            }
        }

        /// <summary>
        /// PROPERTIES -> LINKED OBJECTS
        /// </summary>
        public List<HHBaseObject> ReferencingObjects
        {
            get
            {
                // Computed by the shared manager on each access rather than stored on the object.
                return HHBaseObjectManager.Instance.ReferencingObjects(this);
            }
        }

        public List<HHBaseObject> ReferencedObjects
        {
            get
            {
                return HHBaseObjectManager.Instance.ReferencedObjects(this);
            }
        }

        public void Unlink()
        {
            // Calls the back-end delegate only, so nothing on this object changes here. Like the
            // other delegate-backed members, it throws if the delegate was never assigned.
            AsyncUnlink(this);
        }

        public void Delete()
        {
            AsyncDeleteObject(this);
        }

        public void ObjectFinalize()
        {
        }

        /// <summary>
        /// FILE
        /// </summary>
        public HHBaseObjectFile File { get; set; }

        /// <summary>
        /// TAGS
        /// </summary>
        public List<string> Tags { get; set; } 

        public void RegisterNewObjectAction()
        {
            // Objects without a file are not registered as a new-object action.
            if (File != null)
                BaseObjects.Actions.ActionNewObject.Register(this);
        }

        /// <summary>
        /// HANDLER
        /// </summary>
        public string HandlerName { get; set; }

        /// <summary>
        /// NATIVE POINTERS
        /// </summary>
        public IntPtr NativeBaseObject { get; set; }
        public IntPtr RawNativePointer
        {
            get
            {
                // Resolved through the GetRawNativePointer delegate on every read, unlike
                // NativeBaseObject, which is stored.
                return GetRawNativePointer(this);
            }
        }

        /// <summary>
        /// Always raises the Visibility change. It calls the field's VisibilityUpdaters only when
        /// that field has no pending value modifications (a count of zero or less).
        /// </summary>
        public void _UpdateVisibility(HHBaseObjectField f)
        {
            f.OnPropertyChanged("Visibility");
            if (f.VisibilityUpdaters != null && f.GetNBFieldValueModifications() <= 0) f.VisibilityUpdaters(f.Visibility);
        }

        public void UpdateVisibility()
        {
            foreach (var f in Fields)
            {
                // Each field is queued separately on the UI dispatcher, so the updates run after
                // this method returns, in queue order.
                DispatcherHelper.UIThread.BeginInvoke((Action<HHBaseObjectField>)_UpdateVisibility, f);
            }
        }

        /// <summary>
        /// For each field of the first object, collects the same-named field from every object. A
        /// name is kept only if all objects have it and their Values share a runtime type. E.g.
        /// A{x:int,y:string} and B{x:int,y:int} give one pair, x with [A.x, B.x]. An empty input
        /// gives an empty list.
        /// </summary>
        public static List<KeyValuePair<string, List<HHBaseObjectField>>> GetCommonFields(List<HHBaseObject> objects)
        {            
            if (objects.Count == 0) return new List<KeyValuePair<string, List<HHBaseObjectField>>>();
            return objects[0].Fields.Select((f) =>
            {
                if (objects.All((o) => 
                {
                    // SingleOrDefault throws if one object holds two fields with the same Name.
                    var fobj = o.Fields.SingleOrDefault((g) => { return g.Name == f.Name; });
                    if (fobj == null) return false;
                    // Value is read through dynamic, so fields of any concrete type are compared
                    // by the runtime type of their current value.
                    if (((dynamic)fobj).Value.GetType() != ((dynamic)f).Value.GetType()) return false;
                    return true;
                }))
                {
                    return new KeyValuePair<string, List<HHBaseObjectField>>(f.Name, objects.Select((o) => { return o.Fields.Single((g) => { return g.Name == f.Name; }); }).ToList());
                }
                else return new KeyValuePair<string, List<HHBaseObjectField>>(f.Name, new List<HHBaseObjectField>());
            }).Where((r) => r.Value.Count > 0).ToList();
        }

        /// <summary>
        /// TYPE SYSTEM
        /// </summary>
        public List<HHBaseObjectHandler> BaseClassHandlers { get; set; }
        public List<HHBaseObjectHandler> ChildClassHandlers { get; set; }

        public List<HHBaseObjectHandler> ExposedChildClassHandlers
        {
            get
            {
                // Hidden child handlers are left out, and a new list is built on each read.
                return ChildClassHandlers.Where((HHBaseObjectHandler c) => { return !c.Hidden; }).ToList();
            }
        }

        //PLUGGING
        public bool CanBePlugInto(HHBaseObjectField baseObjectField)
        {
            return HHBaseObjectManager.Instance.FieldCanBePluggedIntoObject(baseObjectField, this);
        }

        /// <summary>
        /// FILTERING
        /// </summary>
        public List<HHBaseObjectField> GetBaseObjectFieldsPuggableWith(HHBaseObjectField field)
        {
            // Keeps only fields on the opposite side of a link (e.g. inputs when the given field
            // is an output), then lets the manager narrow them further.
            List<HHBaseObjectField> fields = Fields.Where((f) => { return field.IsLinkOutput != f.IsLinkOutput; }).ToList();
            return HHBaseObjectManager.Instance.GetBaseObjectFieldsPuggableWith(fields, field);
        }

        public List<HHBaseObjectField> GetBaseObjectFieldsPuggableWith(HHBaseObject baseObject)
        {
            // Only input fields are offered when plugging a whole object in.
            List<HHBaseObjectField> fields = Fields.Where((f) => { return !f.IsLinkOutput; }).ToList();
            return HHBaseObjectManager.Instance.GetBaseObjectFieldsPuggableWithObject(fields, baseObject);
        }

        public bool IsTypeOf(string handlerName)
        {
            // Checks the base-class list; IsInheritedFrom does the same lookup against the
            // child-class list.
            return BaseClassHandlers.Contains((HHBaseObjectManager.BaseObjectHandlers[handlerName]));
        }

        public bool IsInheritedFrom(string handlerName)
        {
            return ChildClassHandlers.Contains((HHBaseObjectManager.BaseObjectHandlers[handlerName]));
        }

        /// <summary>
        /// EXPOSED FIELDS TO THE OUTSIDE
        /// </summary>
        public List<HHBaseObjectField> Fields
        {
            // Returns a snapshot, so fields added later do not appear in a list already returned.
            get { return _Fields.Values.ToList(); }
        }

        public HHBaseObjectField this[string fieldName]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown name, unlike GetField, which returns
                // null.
                return _Fields[fieldName];
            }
        }        

        public void AddDelegate(string name, System.Delegate value, Type t, IntPtr addr)
        {
            // A second delegate with the same name is ignored, keeping the first address.
            if (!_Delegates.ContainsKey(name)) _Delegates.Add(name, new DelegateDef(value, t, addr));
        }

        public HHBaseObjectField GetField(UInt32 id)
        {
            lock(_Fields)
            {
                // Linear search by FieldID under the lock; returns null when no field matches.
                foreach (var f in _Fields)
                {
                    if (f.Value.FieldID == id) return f.Value;
                }
                return null;
            }
                      
        }

        public bool ContainsField(string name)
        {
            return _Fields.ContainsKey(name);
        }

        public void AddField(string name, HHBaseObjectField value)
        {            
            lock (_Fields)
            {
                // Duplicate names are ignored, so the first field added under a name stays.
                if (!_Fields.ContainsKey(name)) _Fields.Add(name, value);
            }
        }

        /// <summary>
        /// PROTOTYPED FIELDS UPDATERS : ALLOW EXTERNAL FIELDS UPDATES (UNSAFE)
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Dynamic assignment such as obj.X = f adds or replaces a field and always reports
            // success. A value that is not an HHBaseObjectField is stored as null.
            if (!_Fields.ContainsKey(binder.Name)) _Fields.Add(binder.Name, value as HHBaseObjectField);
            else _Fields[binder.Name] = value as HHBaseObjectField;
            return true;
        }


        internal object RealObject { get; set; }

        /// <summary>
        /// UPDATE GETTERS
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
                // Lookup order: fields first, then delegates (returned as their DelegateDef, not
                // called), then any property of RealObject through reflection, non-public ones
                // included.
                if (_Fields.ContainsKey(binder.Name))
                {
                    result = _Fields[binder.Name];
                    return true;
                }
                if (_Delegates.ContainsKey(binder.Name))
                {
                    result = _Delegates[binder.Name];
                    return true;
                }

                // If RealObject has no such property, InvokeMember throws rather than this method
                // returning false.
                result = RealObject.GetType().InvokeMember(
                    binder.Name,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty,
                    null,
                    RealObject,
                    null
                );
                return true;
        }

        public TResult InvokeMethod<TResult>(MethodInfo method, object instance)
        {
            // Binds the method to instance as a parameterless Func<TResult> and calls it;
            // CreateDelegate throws if the signature does not fit.
            var delegateInstance = (Func<TResult>)Delegate.CreateDelegate(typeof(Func<TResult>), instance, method);
            return delegateInstance();
        }


        /// <summary>
        /// IMPLEMENTATION OF LINKED OBJECTS
        /// </summary>


        public object DirectInvoke(string name, object[] args)
        {
            // Calls the stored native address directly, with no thread check; an unknown name
            // throws from the dictionary.
            var d = _Delegates[name];
            return DirectInvoker.InvokeAndCreateClassTypeIFN(name, d.Addr, d.Owner.Method, d.DelegateType, null, args);
        }

        /// <summary>
        /// This and _TryInvokeMemberFromName make the same call, keyed by binder or by plain name;
        /// they are the targets sent to the PK dispatcher below.
        /// </summary>
        public object _TryInvokeMember(InvokeMemberBinder binder, object[] args)
        {
            var d = _Delegates[binder.Name];           
            return DirectInvoker.InvokeAndCreateClassTypeIFN(binder.Name, d.Addr, d.Owner.Method, d.DelegateType, null, args);
        }

        public object _TryInvokeMemberFromName(string binderName, object[] args)
        {
            var d = _Delegates[binderName];
            return DirectInvoker.InvokeAndCreateClassTypeIFN(binderName, d.Addr, d.Owner.Method, d.DelegateType, null, args);
        }

        public void AsyncInvokeDelegate(string name, params object[] args)
        {
            if (_Delegates.ContainsKey(name))
            {
                // Off the UI thread, the native call runs right here. On the UI thread it is
                // queued to the PK dispatcher, and this method returns at once without a result.
                if (!DispatcherHelper.UIThread.CheckAccess())
                {
                    var d = _Delegates[name];
                    DirectInvoker.InvokeAndCreateClassTypeIFN(name, d.Addr, d.Owner.Method, d.DelegateType, null, args);
                }
                else DispatcherHelper.PKThread.BeginInvoke((Func<string, object[], object>)_TryInvokeMemberFromName, name, args);
            }           
        }

        public object InvokeDelegate(string name, params object[] args)
        {
            if (_Delegates.ContainsKey(name))
            {
                // Same routing as AsyncInvokeDelegate, but the UI-thread path uses Invoke, so the
                // UI thread blocks until the PK thread returns the result.
                if (!DispatcherHelper.UIThread.CheckAccess())
                {
                    var d = _Delegates[name];
                    return DirectInvoker.InvokeAndCreateClassTypeIFN(name, d.Addr, d.Owner.Method, d.DelegateType, null, args);
                }
                else return DispatcherHelper.PKThread.Invoke((Func<string, object[], object>)_TryInvokeMemberFromName, name,args);
            }
            // Unknown names return null instead of throwing.
            return null;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            if (_Delegates.ContainsKey(binder.Name))
            {
                // Lets obj.SomeDelegate(args) run a registered native delegate, with the same
                // thread routing as InvokeDelegate.
                if (!DispatcherHelper.UIThread.CheckAccess())
                {
                    var d = _Delegates[binder.Name];
                    result = DirectInvoker.InvokeAndCreateClassTypeIFN(binder.Name, d.Addr, d.Owner.Method, d.DelegateType, null, args);
                }
                else result = DispatcherHelper.PKThread.Invoke((Func<InvokeMemberBinder, object[], object>)_TryInvokeMember, binder, args);
                return true;
            }
            // Names that are not delegates fall back to DynamicObject's default, which reports the
            // member as not handled.
            return base.TryInvokeMember(binder, args, out result);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            // Only field names are listed; delegate names and RealObject properties still resolve
            // but are not listed.
            return _Fields.Keys;
        }

        /// <summary>
        /// PROPERTY ITEMS
        /// </summary>
        public List<PropertyItem> PropertyItems
        {
            get
            {
                // Built fresh on each read from a one-object list, through the same builder used
                // for several objects.
                return HBOProperties.BuildPropertyItemsFromObjs(new List<HHBaseObject>() { this });
            }
        }

        /// <summary>
        /// BACK-END DELEGATES
        /// </summary>
        public Func<HHBaseObject, IntPtr> GetRawNativePointer { get; set; }
        /// <summary>
        /// Back-end hooks assigned from outside; each member above that calls one throws if it was
        /// never assigned.
        /// </summary>
        public Action<HHBaseObject, string> Rename { get; set; }
        public Action<HHBaseObject, string> RenameFullName { get; set; }
        public Action<HHBaseObject, Point> AsyncSetBaseObjectPosition { get; set; }
        public Action<HHBaseObject> AsyncDeleteObject { get; set; }
        public Action<HHBaseObject> AsyncUnlink { get; set; }
        public Action<HHBaseObject, EMinificationMode> AsyncSetMinificationMode { get; set; }
        /// <summary>
        /// Optional; receives the new mode from UpdateMinificationModeFromSource.
        /// </summary>
        public Action<EMinificationMode> MinificationNotifier;


        public enum EMinificationMode
        {
            /// <summary>
            /// Minimized is 0, so a default-initialized value of this enum reads as Minimized, not
            /// Normal.
            /// </summary>
            Minimized = 0,
            Normal,
            Maximized
        }
    }
}
