/*
 * Defines the managed side of a base-object system: a singleton manager whose operations are
 * delegate properties assigned elsewhere, a dynamic file wrapper whose reload, save, rename and
 * merge calls go through further assignable delegates, and handlers that register themselves by
 * published name. Blocking operations build an awaiter, invoke the delegate and wait on the
 * awaiter. Files, objects, pending objects and handlers live in static dictionaries on the
 * manager. Field refresh requests are queued under a lock and drained in batches by
 * ExecutePendingTasks, which keeps re-posting itself at Background priority until the UI and the
 * action system are idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;


using HHActions;
using System.Dynamic;

namespace HHTools
{
    /// <summary>
    /// Dynamic object, so scripts can read, set and invoke members that are stored by name in
    /// _Object. Queries about objects and fields are forwarded to HHBaseObjectManager.Instance.
    /// </summary>
    public class HHBaseObjectFile : DynamicObject
    {
        /// <summary>
        /// Shared placeholder that keeps ActionManager non-null; every file without its own manager
        /// uses this same instance.
        /// </summary>
        private static ActionManager DummyActionManager = new ActionManager();
        private ActionManager _ActionManager = DummyActionManager;
        #region Accessors
        /// <summary>
        /// Assigning null calls UnregisterFile on the current manager, which may be the shared
        /// placeholder, and then falls back to the placeholder. A non-null manager gets
        /// RegisterFile(this) before it is stored.
        /// </summary>
        public ActionManager ActionManager
        {
            get { return _ActionManager; }
            set
            {
                if (value == null)
                {
                    if (_ActionManager != null)
                        _ActionManager.UnregisterFile(this);
                    _ActionManager = DummyActionManager;
                    return;
                }
                value.RegisterFile(this);
                _ActionManager = value;
            }
        }

        public string Path { get; set; }

        public List<HHUnknownBaseObject> UnknownObjects { get; set; }

        public EventHandler BaseObjectsInFileChanged { get; set; }
        public Func<HHBaseObjectFile, bool> Notifiers { get; set; }

        #endregion

        #region Managements

        /// <summary>
        /// Backing store for the dynamic members and for the string indexer, keyed by member name.
        /// </summary>
        Dictionary<string, object> _Object = new Dictionary<string, object>();

        /// <summary>
        /// Deletes the objects the manager reports as internally connected in the reverse of the
        /// reported order, then obj last. obj is taken out of the list so the loop does not delete
        /// it early. The IsDestroyed/IsDestroying checks skip objects that are already gone or
        /// being deleted.
        /// </summary>
        public void DeleteInternalConnectedObjects(HHBaseObject obj)
        {
            if (obj == null)
                return;

            List<HHBaseObject> ConnectedObjects = HHBaseObjectManager.Instance.GetInternalConnectedObjects(obj);
            ConnectedObjects.Reverse();

            if (ConnectedObjects.Contains(obj))
                ConnectedObjects.Remove(obj);
            foreach (HHBaseObject oItem in ConnectedObjects)
            {
                if (!oItem.IsDestroyed && !oItem.IsDestroying)
                    oItem.Delete();
            }

            if (!obj.IsDestroyed && !obj.IsDestroying)
                obj.Delete();

        }

        /// <summary>
        /// Deletes obj and recurses into what it references, but stops at an object that has more
        /// than one real referrer. Example: obj referenced by two objects whose names lack
        /// "__EDITOR_CURVE_" gives nUseNB 2, so nothing is deleted; one such referrer plus any
        /// number of editor-curve referrers still allows deletion. The referenced list is read
        /// before obj.Delete, while obj still exists. Objects named in excludeListName, or whose
        /// HandlerName is in excludeType, are neither deleted nor descended into.
        /// </summary>
        public void DeleteAllConnectedObjects(HHBaseObject obj, List<string> excludeListName, List<string> excludeType)
        {
            // On ne supprime l'objet que si il n'a plus d'objet fils référençant directement
            int nUseNB = 0;
            foreach (HHBaseObject oItem_Src in obj.ReferencingObjects)
            {
                string oItemName = oItem_Src.Name;
                if (!oItemName.Contains("__EDITOR_CURVE_"))
                    ++nUseNB;
            }
            if (nUseNB > 1)
                return;


            List<HHBaseObject> connectedObjects = HHBaseObjectManager.Instance.ReferencedObjects(obj);
            obj.Delete();
            foreach (HHBaseObject oItem in connectedObjects)
            {
               if (!oItem.IsDestroyed && 
                   !excludeListName.Contains(oItem.Name) &&
                   !excludeType.Contains(oItem.HandlerName))
                {
                    DeleteAllConnectedObjects(oItem, excludeListName, excludeType);
                }    
            }
        }

        /// <summary>
        /// ReloadImpl, SaveFileImpl, RenameImpl and MergeImpl are called by the methods below with
        /// this file as the first argument, so they must be assigned before those methods run.
        /// </summary>
        public Func<HHBaseObjectFile, bool> ReloadImpl { get; set; }
        
        public Action<HHBaseObjectFile, string, bool, bool, AsyncBaseObjectFileSaveResult> SaveFileImpl { get; set; }

        public Action<HHBaseObjectFile, string, AsyncBaseObjectFileRenameResult> RenameImpl { get; set; }
        public Action<HHBaseObjectFile, string, AsyncBaseObjectMergeFileResult> MergeImpl { get; set; }

        public Action<HHBaseObjectFile, string, string, Point, AsyncBaseObjectResult> AsyncNewObject { get; set; }

        /// <summary>
        /// Creates an object of the handler in the file and waits for it.
        /// </summary>
        public HHBaseObject NewObject(HHBaseObjectFile file, string handlerName, string objectName = null, Point position = default(Point))
        {
            // The object is created in the file passed as an argument, which need not be this
            // instance; the creation and the waiting are both done by
            // AsyncBaseObjectResult.WaitingNewBaseObject.
            return AsyncBaseObjectResult.WaitingNewBaseObject(file, handlerName, objectName, position);
        }

        public HHBaseObject NewObject(HHBaseObjectFile file, string handlerName, Point position)
        {
            return NewObject(file, handlerName, null, position);
        }

        /// <summary>
        /// This method should be called in the main thread
        /// Synchronously
        /// </summary>
        public bool Reload()
        {
            return ReloadImpl(this);
        }

        /// <summary>
        /// Renaming to the current Path returns true without calling RenameImpl. Otherwise the
        /// method blocks on the rename awaiter and returns its Result.
        /// </summary>
        public bool Rename(string newName)
        {
            string actualName = this.Path;
            if (actualName != newName)
            {
                AsyncBaseObjectFileRenameResult result = new AsyncBaseObjectFileRenameResult();
                RenameImpl(this, newName, result);
                result.Wait();
                return result.Result;
            }
            return true;
        }
        /// <summary>
        /// This method should be called in the main thread
        /// Asynchronously
        /// </summary>
        public void AsyncMerge(string humanReadableBlocks, AsyncBaseObjectMergeFileResult result)
        {

            // The discard bracket closes as soon as MergeImpl returns, not when result completes.
            // Only work done synchronously inside MergeImpl falls between BeginDiscardActions and
            // EndDiscardActions.
            ActionManager.BeginDiscardActions();

            MergeImpl(this, humanReadableBlocks, result);

            ActionManager.EndDiscardActions();

        }

        void _OnFileSaved(bool succeed)
        {

        }

        /// <summary>
        /// Blocks until SaveFileImpl reports through the awaiter. The third argument passed to
        /// SaveFileImpl is always false here.
        /// </summary>
        public bool SaveFile(string alternatePath = null, bool removeOldPathIfDifferent = false, bool silent = false)
        {
            AsyncBaseObjectFileSaveResult awaiter = new AsyncBaseObjectFileSaveResult(silent);

            SaveFileImpl(this, alternatePath, false, removeOldPathIfDifferent, awaiter);

            awaiter.Wait();

            if (!awaiter.IsSucceeded)
            {
                string path = this.Path;
                // A failed save of a path containing "Config/" is reported as success and shows no
                // message.
                if (path.Contains("Config/"))
                    return true;

                string alternateLoggingPath = string.IsNullOrEmpty(alternatePath) ? path : alternatePath;
                // This default message is replaced only if the attribute lookup succeeds and finds
                // ReadOnly; any exception from the path mapping or from GetAttributes is
                // swallowed, so the default stays. The attributes checked are those of the file's
                // own Path, while the message names alternatePath when one is given.
                string error = "Unauthorized access";
                try
                {
                    string physicalPath = EditorBackend.VirtualToPhysical(path);
                    FileAttributes attr = System.IO.File.GetAttributes(physicalPath);
                    if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        error = "File is readonly";
                    
                }
                catch { }
                if (!silent)
                    MessageBox.Show("Cannot save \"" + alternateLoggingPath + "\"\nError : " + error + "\nPlease check this file has write-access.", "An error has occurred while saving", MessageBoxButton.OK, MessageBoxImage.Hand);

            }
            // Apart from the Config/ case above, a failed save returns false even after the dialog
            // has been shown.
            return awaiter.IsSucceeded;
        }

        /// <summary>
        /// Returns all BaseObject's handled by a BaseObjectHandler that are compatibles with f
        /// </summary> 
        public List<HHBaseObject> GetBaseObjectsPuggableWith(HHBaseObjectField f)
        {
            // An output link field gets an empty list here, whereas
            // HHBaseObjectHandler.GetBaseObjectHandlersPuggableWith returns null in the same case.
            if (f.IsLinkOutput)
                return new List<HHBaseObject>();

            return HHBaseObjectManager.Instance.GetBaseObjectsPuggableWith(Objects, f);
        }

        /// <summary>
        /// Returns all fields that are compatibles with f
        /// </summary> 
        public List<HHBaseObjectField> GetBaseObjectFieldsPuggableWith(HHBaseObjectField f)
        {
            // Flattens every field of every object in Objects and lets the manager's delegate keep
            // those compatible with f.
            var l = new List<HHBaseObjectField>();

            foreach (var oPair in Objects)
                l.AddRange(oPair.Fields);

            return HHBaseObjectManager.Instance.GetBaseObjectFieldsPuggableWith(l, f);
        }

        /// <summary>
        /// Returns all fields that are compatibles with the object oField
        /// </summary> 
        public List<HHBaseObjectField> GetBaseObjectFieldsPuggableWithObject(HHBaseObject oField)
        {
            // Same flattening as above, but the candidate fields are filtered against a whole
            // object instead of a single field.
            var l = new List<HHBaseObjectField>();

            foreach (var oPair in Objects)
                l.AddRange(oPair.Fields);

            return HHBaseObjectManager.Instance.GetBaseObjectFieldsPuggableWithObject(l, oField);
        }

        #endregion

        #region Unaccessible Lists

        /// <summary>
        /// "Contains" everything except Unknown Objects
        /// </summary> 
        public List<HHBaseObject> Objects
        {
            get
            {
                // Objects is just CachedObjects, which stays null until something assigns it.
                return CachedObjects;
            }
        }
        
        public List<HHBaseObject> CachedObjects { get; set; }

        public IntPtr NativeBaseObjectFile { get; set; }


        public bool IsModified
        {
            // Recomputed on every read through the manager's FileModified delegate; nothing is
            // cached here.
            get { return HHBaseObjectManager.Instance.FileModified(this); }
        }

        // HHBaseObjectFiles can be accessed with this syntax : 
        // HHBaseObjectFile[ObjectName]
        // HHBaseObjectFile.ObjectName
        public object this[string objectName]
        {
            get
            {
                // Unlike the dynamic getter, the indexer has no fallback, so an unknown name
                // throws KeyNotFoundException.
                return _Object[objectName];
            }
        }
        public void AddMember(string name, object value)
        {
            // AddMember never overwrites an existing entry, whereas dynamic assignment through
            // TrySetMember does.
            if (!_Object.ContainsKey(name))
                _Object.Add(name, value);
        }
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Always returns true, so dynamic assignment of any member name succeeds and creates
            // the entry if it is missing.
            if (!_Object.ContainsKey(binder.Name))
                _Object.Add(binder.Name, value);
            else
                _Object[binder.Name] = value;
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (_Object.ContainsKey(binder.Name))
            {
                result = _Object[binder.Name];
                return true;
            }
            // Names not in _Object go to DynamicObject's default, which returns false, so the
            // runtime binder raises its usual missing-member error.
            return base.TryGetMember(binder, out result);
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            // Only stored delegates can be invoked. DynamicInvoke checks argument count and types
            // at run time and wraps any exception thrown by the delegate in
            // TargetInvocationException.
            if (_Object.ContainsKey(binder.Name) && _Object[binder.Name] is Delegate)
            {
                result = (_Object[binder.Name] as Delegate).DynamicInvoke(args);
                return true;
            }
            return base.TryInvokeMember(binder, args, out result);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _Object.Keys;
        }
        #endregion
    }

    /// <summary>
    /// Describes a creatable object type through a prototype DummyBaseObject. The compatibility
    /// queries run the manager's pluggability delegates on these prototypes and map the matching
    /// prototypes back to their handlers.
    /// </summary>
    public class HHBaseObjectHandler : DependencyObject
    {
        public HHBaseObjectHandler(string n, bool h, HHBaseObject p)
        {
            this.DummyBaseObject = p;
            this.PublishedName = n;
            this.Hidden = h; 

            // Constructing a handler registers it in the static BaseObjectHandlers map. A second
            // handler with the same PublishedName makes Dictionary.Add throw ArgumentException.
            HHBaseObjectManager.BaseObjectHandlers.Add(this.PublishedName, this);
        }

        public HHBaseObject DummyBaseObject { get; set; }

        public bool Hidden { get; set; }
        public string PublishedName { get; set; }

        public static List<HHBaseObjectHandler> GetBaseObjectHandlersPuggableWith(HHBaseObjectField f)
        {
            // Returns null, not an empty list, when f is not a link or is an output link.
            if (!f.IsLink || f.IsLinkOutput)
                return null;

            // Example: with handlers A and B whose prototypes are pA and pB, if the manager
            // reports only pB as pluggable with f, the result is [B].
            var l = HHBaseObjectManager.BaseObjectHandlers.Values.Select(boh => boh.DummyBaseObject).ToList();
            var fakeBaseObjectsCompatibles = HHBaseObjectManager.Instance.GetBaseObjectsPuggableWith(l, f);

            return HHBaseObjectManager.BaseObjectHandlers.Values
                .Where(boh => fakeBaseObjectsCompatibles.Contains(boh.DummyBaseObject)).ToList();
        }

        public static List<HHBaseObjectHandler> GetBaseObjectHandlersWithFieldsPuggableWith(HHBaseObjectField f)
        {
            if (!f.IsLink)
                return null;

            // Collects prototype fields whose direction is the opposite of f's, so an output f is
            // matched against input fields and an input f against output fields.
            var l = HHBaseObjectManager.BaseObjectHandlers.Values
                .SelectMany(boh => boh.DummyBaseObject.Fields.Where(boh_field => boh_field.IsLinkOutput != f.IsLinkOutput)).ToList();

            var fieldsCompatibles = HHBaseObjectManager.Instance.GetBaseObjectFieldsPuggableWith(l, f);

            // The Select is deferred and is enumerated again for each handler's Contains check
            // below. A prototype with several matching fields appears several times, which does
            // not change the result.
            var fakeBaseObjectsCompatibles = fieldsCompatibles
                .Select(bof => bof.ParentObject);

            return HHBaseObjectManager.BaseObjectHandlers.Values
                .Where(boh => fakeBaseObjectsCompatibles.Contains(boh.DummyBaseObject)).ToList();
        }

        public static List<HHBaseObjectHandler> GetBaseObjectHandlersWithFieldsPuggableWith(HHBaseObject baseObject)
        {
            // Only the prototypes' input fields are candidates for plugging baseObject into.
            var l = HHBaseObjectManager.BaseObjectHandlers.Values
                .SelectMany(boh => boh.DummyBaseObject.Fields.Where(boh_field => !boh_field.IsLinkOutput)).ToList();

            var fieldsCompatibles = HHBaseObjectManager.Instance.GetBaseObjectFieldsPuggableWithObject(l, baseObject);

            var fakeBaseObjectsCompatibles = fieldsCompatibles
                .Select(bof => bof.ParentObject);

            return HHBaseObjectManager.BaseObjectHandlers.Values
                .Where(boh => fakeBaseObjectsCompatibles.Contains(boh.DummyBaseObject)).ToList();
        }
    }

    /// <summary>
    /// Singleton reached through Instance or Interface. Most of its operations are delegate
    /// properties assigned from outside, and, like HHBaseObjectFile, it keeps script-set members in
    /// _Fields.
    /// </summary>
    public class HHBaseObjectManager : DynamicObject
    {
        private HHBaseObjectManager()
        { }

        public static DispatcherTimer Timer;

        Dictionary<string, object> _Fields = new Dictionary<string, object>();
        public bool Setup()
        {
            // Builds a 10 ms timer at Background priority on the UI thread's dispatcher, with
            // Timer_OnForceRefresh as its tick handler, and starts it. Each Setup call replaces
            // the static Timer, and Setup always returns true.
            Timer = new DispatcherTimer(TimeSpan.FromSeconds(0.01), DispatcherPriority.Background, Timer_OnForceRefresh, DispatcherHelper.UIThread.GetDispatcher());
            Timer.Stop();
            Timer.Start();
            Timer.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Queue of fields waiting for NotifyAndUpdateVisibility. AddPendingUpdateField and
        /// ExecutePendingTasks both lock on the list itself.
        /// </summary>
        public static List<HHBaseObjectField> PendingUpdateFields = new List<HHBaseObjectField>();
        public static bool IsExecutingPendingTasks = false;

        /// <summary>
        /// Batch ticket counter: it starts at 1 and goes up once for each drained batch, and
        /// ExecutePendingTasks defers any call whose msgID is still ahead of it.
        /// </summary>
        static uint _ExecutePendingTasksID_1 = 1;
        public static void ExecutePendingTasks(bool forced, uint msgID)
        {
            // The call re-posts itself with the same arguments at Background priority when the UI
            // dispatcher is not ready, the UI thread is suspended, ActionsRunning.None() is false,
            // or msgID is ahead of the counter. Example: with the counter at 1 and calls for msgID
            // 1 and 2 queued, msgID 2 keeps re-posting until the msgID 1 call drains a batch and
            // the counter becomes 2.
            if (!DispatcherHelper.UIThread.IsReady() ||
                    ThreadDispatcher.IsUIThreadSuspended() ||
                    !ActionsRunning.None() ||
                    msgID > _ExecutePendingTasksID_1
                )
            {
                DispatcherHelper.UIThread.GetDispatcher().BeginInvoke(new Action<bool, uint>(ExecutePendingTasks), DispatcherPriority.Background, forced, msgID);
                return;
            }
            // Any failed inner condition drops out of the using block to the re-post at the end,
            // so the call keeps retrying until it drains one batch. forced only lifts the
            // PKThread.IsInvokeRunning condition.
            using (Scope _ = new Scope())
            {
                if (ActionManager.ActionRunning <= 0)
                {
                    if (forced || !DispatcherHelper.PKThread.IsInvokeRunning)
                    {
                        if (ActionManager.IsOneActionIsExectuting() == false && ActionManager.IsOnePendingTransaction() == false)
                        {
                            // The counter goes up before the drain, which lets the next msgID
                            // through on its next attempt. IsExecutingPendingTasks is raised only
                            // while the refresh loop runs.
                            _ExecutePendingTasksID_1++;

                            IsExecutingPendingTasks = true;
                            List<HHBaseObjectField> fieldsToRefresh = new List<HHBaseObjectField>();
                            // The queue is copied and cleared under the lock; fields queued while
                            // this batch runs wait for a later batch.
                            lock (PendingUpdateFields)
                            {
                                fieldsToRefresh.AddRange(PendingUpdateFields);
                                PendingUpdateFields.Clear();
                            }
                            // Distinct collapses repeated requests, using the field type's
                            // equality, so each field is refreshed at most once per batch.
                            fieldsToRefresh = fieldsToRefresh.Distinct().ToList();
                            foreach (HHBaseObjectField oField in fieldsToRefresh)
                            {
                                // Fields that still report pending value modifications, or whose
                                // parent object is destroyed, leave this batch without being
                                // queued again.
                                if (oField.GetNBFieldValueModifications() <= 0 && !oField.ParentObject.IsDestroyed)
                                {
                                    oField.NotifyAndUpdateVisibility(true);
                                }
                            }
                            IsExecutingPendingTasks = false;
                            return;
                        }
                    }
                }
            }
            DispatcherHelper.UIThread.GetDispatcher().BeginInvoke(new Action<bool,uint>(ExecutePendingTasks), DispatcherPriority.Background, forced, msgID);
        }

        void Timer_OnForceRefresh(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Enqueues under the lock shared with ExecutePendingTasks; duplicates are allowed and are
        /// collapsed when the queue is drained.
        /// </summary>
        public static void AddPendingUpdateField(HHBaseObjectField f)
        {
            lock (PendingUpdateFields)
            {
                PendingUpdateFields.Add(f);
            }
        }

        public void AddMember(string name, object value)
        {
            if (!_Fields.ContainsKey(name))
                _Fields.Add(name, value);
        }
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (!_Fields.ContainsKey(binder.Name))
                _Fields.Add(binder.Name, value);
            else
                _Fields[binder.Name] = value;
            return true;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (_Fields.ContainsKey(binder.Name))
            {
                result = _Fields[binder.Name];
                return true;
            }
            return base.TryGetMember(binder, out result);
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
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

        /// <summary>
        /// Created once when the type is initialized; the private constructor makes this the only
        /// instance.
        /// </summary>
        static HHBaseObjectManager _uniqueInstance = new HHBaseObjectManager();
        
        public static HHBaseObjectManager Interface { get { return Instance; } }

        public static HHBaseObjectManager Instance {
            get { return _uniqueInstance; }
        }

        /// <summary>
        /// Delegate slots filled from outside; each must be assigned before anything calls it.
        /// </summary>
        public Func<string, bool> UnloadFile { get; set; }

        public Func<string, string> FindFilePackPath { get; set; }
        
        public Action<string, bool, AsyncBaseObjectFileResult> BaseObjectFileAndCreateIFN { get; set; }
        /// <summary>
        /// Asynchronous BaseObject getter and creator.
        /// </summary> 
        /// <param name="path">
        /// Path of objectname to retreive from
        /// </param>
        /// <param name="result">
        /// AsyncBaseObjectResult interface to fill in upon return
        /// </param>
        public Action<string, AsyncBaseObjectResult> BaseObjectAndCreateIFN { get; set; }

        public Func<List<HHBaseObjectFile>> ListFiles { get; set; }

        public Func<HHBaseObject, List<HHBaseObject>> GetInternalConnectedObjects { get; set; }
        public Func<HHBaseObject, List<HHBaseObject>> GetConnectedObjects { get; set; }

        public Func<List<HHBaseObject>, string> ConvertToString { get; set; }
        public Func<List<HHBaseObject>, string> ConvertObjectToHumanReadableTemplate { get; set; }

        public Func<HHBaseObject, List<HHBaseObject>> ReferencingObjects { get; set; }

        public Func<HHBaseObject, List<HHBaseObject>> ReferencedObjects { get; set; }

        public Func<bool> GetHandlerList { get; set; }

        public Func<HHBaseObjectFile, bool> FileModified { get; set; }
        public Func<HHBaseObjectField, HHBaseObjectField, bool> FieldCanBePluggedInto { get; set; }
        public Func<HHBaseObjectField, HHBaseObject, bool> FieldCanBePluggedIntoObject { get; set; }

        public Func<List<HHBaseObjectField>, HHBaseObject ,List<HHBaseObjectField>> GetBaseObjectFieldsPuggableWithObject { get; set; }
        public Func<List<HHBaseObjectField>, HHBaseObjectField, List<HHBaseObjectField>> GetBaseObjectFieldsPuggableWith { get; set; }
        public Func<List<HHBaseObject>, HHBaseObjectField, List<HHBaseObject>> GetBaseObjectsPuggableWith { get; set; }

        /// <summary>
        /// Walks upward through ReferencingObjects depth-first and returns true as soon as needle
        /// appears at any level above haystack; haystack does not count as its own parent. Example:
        /// if C is referenced by B, B by A, and A by nothing, then IsInParentTree(A, C) is true and
        /// IsInParentTree(C, A) is false.
        /// </summary>
        public bool IsInParentTree(HHBaseObject needle, HHBaseObject haystack)
        {
            List<HHBaseObject> refObjs = HHBaseObjectManager.Instance.ReferencingObjects(haystack);
            foreach (HHBaseObject oItem in refObjs)
            {
                if (oItem == needle || IsInParentTree(needle, oItem))
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Process-wide registries keyed by name or path. BaseObjectFiles is the cache that
        /// AsyncBaseObjectFileResult.BaseObjectFileAndCreateIFN checks before asking the manager,
        /// and handler constructors fill BaseObjectHandlers.
        /// </summary>
        static Dictionary<string, HHBaseObject> m_BaseObjects = new Dictionary<string, HHBaseObject>();
        public static Dictionary<string, HHBaseObject> BaseObjects { get { return m_BaseObjects; } }
        static Dictionary<string, AsyncBaseObjectResult> m_PendingBaseObjects = new Dictionary<string, AsyncBaseObjectResult>();
        public static Dictionary<string, AsyncBaseObjectResult> PendingBaseObjects { get { return m_PendingBaseObjects; } }

        static Dictionary<string, HHBaseObjectFile> m_BaseObjectFiles = new Dictionary<string, HHBaseObjectFile>();
        public static Dictionary<string, HHBaseObjectFile> BaseObjectFiles { get { return m_BaseObjectFiles; } }

        static Dictionary<string, HHBaseObjectHandler> m_BaseObjectHandlers = new Dictionary<string, HHBaseObjectHandler>();
        public static Dictionary<string, HHBaseObjectHandler> BaseObjectHandlers { get { return m_BaseObjectHandlers; } }

    }

}
