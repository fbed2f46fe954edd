/*
 * Keeps a cached list of particle fields for each descriptor, gathered asynchronously by the
 * native editor, and exposes the current descriptor's list plus a prepared new field with
 * suggestions. GatherFields queues an AsyncFieldResult and passes the address of its pinned array
 * to a native method, along with a function pointer to OnParticleGatherFieldsNotify. The native
 * side fills the array and calls back with a count. That callback moves to the UI thread, takes
 * the oldest queued result, converts and sorts the entries into ParticleField objects and caches
 * them, rebuilds FieldList, runs the UI refresh delegate and then the request's notifier. AddField
 * edits the descriptor's field declaration links inside an undo transaction and then requests the
 * list again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace HHTools.Editors
{
    /// <summary>
    /// Show CParticleDescriptor fields suggestions 
    /// </summary>
    public class LayerFieldsHelper : DependencyObject, INotifyPropertyChanged
    {
        #region INotify interface
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Data
        public List<ParticleField> FieldList { get; set; }
        public HHBaseObject GetCurrentDescriptor()
        {
            return m_CurrentDescriptor;
        }
        /// <summary>
        /// Setting the descriptor always re-gathers its fields without blocking, even when a list
        /// is cached. When the gather lands, _OnRefresh updates the suggestions and fires the field
        /// property's notifiers.
        /// </summary>
        public void SetCurrentDescriptor(HHBaseObject pDesc)
        {
            m_CurrentDescriptor = pDesc;
            GetFieldList(m_CurrentDescriptor, /* refresh */ true, _OnRefresh, /* wait */ false);
        }

        /// <summary>
        /// Cache keyed by descriptor, filled only by OnParticleGatherFieldsNotify.
        /// </summary>
        Dictionary<HHBaseObject, List<ParticleField>> m_AllFieldLists = new Dictionary<HHBaseObject, List<ParticleField>>();
        /// <summary>
        /// Pending gathers in request order. Each native callback is matched to the oldest entry,
        /// so callbacks must return in the order the requests were sent.
        /// </summary>
        Queue _GatherFieldResult = new Queue();

        public ParticleEditor m_Editor;
        public HHBaseObject m_CurrentDescriptor;
        string _HboFieldName_Fields;
        string _GetFieldMethodName;
        /// <summary>
        /// Held in a field so the delegate stays reachable while native code may call the function
        /// pointer made from it. If the delegate were collected, that pointer would no longer be
        /// valid.
        /// </summary>
        NotifyDelegate
            _ParticleGatherFieldsNotifyDelegate;

        public const string
            k_HboFieldName_Fields = "CustomFields",
            k_HboFieldName_ParentFields = "VirtualParentFields",
            k_HboMethod_Spatial = "FillParticleFieldsFromSpatialDescriptor",
            k_HboMethod_Fields = "FillParticleFields",
            k_HboMethod_ParentFields = "FillParticleParentFields";

        /// <summary>
        /// Static, so the reentry guard in _OnRefresh is shared by every instance: while any helper
        /// is refreshing, calls on all helpers are skipped.
        /// </summary>
        static bool _Refreshing = false;

        Action
            RefreshUI;

        /// <summary>
        /// fieldName_Fields names the descriptor property that holds the field list, and
        /// getFieldMethodName names the native method to invoke. Nothing is gathered here; the
        /// first gather comes from SetCurrentDescriptor or GetFieldList.
        /// </summary>
        public LayerFieldsHelper(ParticleEditor editor, HHBaseObject desc, string fieldName_Fields, string getFieldMethodName, Action refreshDelegate)
        {
            m_Editor = editor;
            m_CurrentDescriptor = desc;

            _HboFieldName_Fields = fieldName_Fields;
            _ParticleGatherFieldsNotifyDelegate = new NotifyDelegate(OnParticleGatherFieldsNotify);

            FieldList = new List<ParticleField>();
            m_AllFieldLists = new Dictionary<HHBaseObject, List<ParticleField>>();
            m_FieldToAdd = new ParticleField(/* layerFieldsHelper */ this, _HboFieldName_Fields);
            // Only the exact value k_HboFieldName_Fields gives the default name "NewField". Any
            // other property name gets "NewParentField".
            if (_HboFieldName_Fields == LayerFieldsHelper.k_HboFieldName_Fields)
            {
                m_FieldToAdd.ResetToNewFieldValues("NewField");
            }
            else
            {
                m_FieldToAdd.ResetToNewFieldValues("NewParentField");
            }

            _GetFieldMethodName = getFieldMethodName;
            RefreshUI = refreshDelegate;
        }

        /// <summary>
        /// HBO get field list 
        /// </summary>
        public void GetFieldList(HHBaseObject desc, bool forceRefresh, Action<AsyncFieldResult> onNotify, bool wait)
        {
            // A null descriptor counts as not cached, so it is always gathered with a null native
            // pointer.
            bool isExist = desc == null ? false : m_AllFieldLists.ContainsKey(desc);

            // not exist || forceRefresh 
            if (!isExist || forceRefresh)
            {
                // When the list is cached and no refresh is forced, nothing happens and onNotify
                // is never called.
                GatherFields(_GetFieldMethodName, desc, /* isExist */ isExist, onNotify, wait);
            }
        }

        public void GatherFields(string methodName, HHBaseObject pDesc, bool isExist, Action<AsyncFieldResult> onNotify, bool wait)
        {
            // The result pins its own 128-entry array on construction; the native method writes
            // the gathered field properties into that array.
            AsyncFieldResult asyncFieldResult = new AsyncFieldResult(pDesc, isExist, onNotify);

            // With no native editor, nothing is queued or invoked, so neither the notifier nor the
            // UI refresh runs, and wait has no effect.
            HHBaseObject _editor = m_Editor.NativeEditor;
            if (_editor != null)
            {
                IntPtr pDesc_NativeBaseObject = pDesc == null ? IntPtr.Zero : pDesc.NativeBaseObject;
                // Enqueued before the native call, so the entry is already in the queue if the
                // callback fires right away.
                _GatherFieldResult.Enqueue(asyncFieldResult);
                _editor.AsyncInvokeDelegate(methodName,
                    pDesc_NativeBaseObject,
                    asyncFieldResult.AddrOfPinnedObject(),
                    Marshal.GetFunctionPointerForDelegate<NotifyDelegate>(_ParticleGatherFieldsNotifyDelegate)
                );

                // NOTE: sync implementation for simulation cache fields
                if (wait)
                {
                    // Pumps pending dispatcher work until the callback has been handled on the UI
                    // thread. AsyncFieldResult.Wait describes when it stops early.
                    asyncFieldResult.Wait();
                }
            }
        }

        /// <summary>
        /// Keeps a field only when it is not private or has a nonzero storage size, so private
        /// fields with no storage are dropped. Each chained OrderBy is a stable sort, so the last
        /// key becomes the primary one. The result lists non-private before private, then editable
        /// before non-editable, then non-simulation-cache before simulation-cache, with names
        /// sorted inside each group.
        /// </summary>
        List<ParticleField> _FieldsArrayToList(AsyncFieldResult asyncFieldResult, uint count, string fieldListHboFieldName)
        {
            List<ParticleField> newFieldList = new List<ParticleField>();
            // count comes straight from the native callback. The array holds 128 entries, so a
            // count above 128 makes GetFieldsArray throw IndexOutOfRangeException.
            for (int i = 0; i < (long)count; ++i)
            {
                SFieldProperties field = asyncFieldResult.GetFieldsArray(i);
                if (field.IsPrivate == 0 || field.StorageSize != 0)
                {
                    ParticleField pf = new ParticleField(/* layerFieldsHelper */ this, fieldListHboFieldName);
                    pf.IsUsed = Convert.ToBoolean(field.IsUsed);
                    pf.IsSpawnContant = Convert.ToBoolean(field.IsSpawnContant);
                    pf.IsEvolveContant = Convert.ToBoolean(field.IsEvolveContant);
                    pf.StorageSize = field.StorageSize;
                    pf.IsEditable = Convert.ToBoolean(field.IsEditable);
                    pf.IsVirtual = Convert.ToBoolean(field.IsVirtual);
                    pf.IsPrivate = Convert.ToBoolean(field.IsPrivate);
                    pf.IsSimCacheField = Convert.ToBoolean(field.IsSimCacheField);
                    pf.EnableSimCacheLerp = Convert.ToBoolean(field.EnableSimCacheLerp);
                    pf.TransformFilter = Convert.ToInt32(field.TransformFilter);
                    // Name, type and base-object strings are read as ANSI C strings from native
                    // pointers held in the entry.
                    pf.FieldName = Marshal.PtrToStringAnsi(field.FieldName);
                    pf.FieldType = Marshal.PtrToStringAnsi(field.FieldType);

                    string lFieldBBOName = Marshal.PtrToStringAnsi(field.BaseObject);
                    // The base object is linked only when its name is non-empty and already
                    // present in HHBaseObjectManager.BaseObjects; otherwise pf.BaseObject stays
                    // unset.
                    if (!string.IsNullOrEmpty(lFieldBBOName) && HHBaseObjectManager.BaseObjects.ContainsKey(lFieldBBOName))
                    {
                        pf.BaseObject = HHBaseObjectManager.BaseObjects[lFieldBBOName];
                    }

                    newFieldList.Add(pf);
                }
            }

            // sort:
            // - first, by field name
            // - second, non SimCacheField
            // - third, non non-editable
            // - last, private
            return new List<ParticleField>(newFieldList.OrderBy(x => x.FieldName).OrderBy(x => x.IsSimCacheField).OrderBy(x => !x.IsEditable).OrderBy(x => x.IsPrivate == true));
        }

        /// <summary>
        /// check refresh.
        /// </summary>
        void OnParticleGatherFieldsNotify(uint count)
        {
            // A callback with no pending request is ignored. This check runs again after the hop
            // to the UI thread.
            if (_GatherFieldResult.Count == 0)
            {
                return;
            }

            // Native code may call back on any thread. The call is re-posted to the UI thread with
            // the same count, so the queue, cache and FieldList are touched only there.
            if (!DispatcherHelper.UIThread.CheckAccess())
            {
                DispatcherHelper.UIThread.BeginInvoke(new NotifyDelegate(OnParticleGatherFieldsNotify), count);
                return;
            }

            AsyncFieldResult asyncFieldResult = _GatherFieldResult.Dequeue() as AsyncFieldResult;

            // Converted with this helper's own field-list property name, which every ParticleField
            // created here carries.
            asyncFieldResult.Fields = _FieldsArrayToList(asyncFieldResult, count, _HboFieldName_Fields);
            // The newest gather for a descriptor replaces any earlier cached list. A gather made
            // with no descriptor is not cached.
            if (asyncFieldResult.Desc != null && !m_AllFieldLists.ContainsKey(asyncFieldResult.Desc))
			{
                m_AllFieldLists.Add(asyncFieldResult.Desc, asyncFieldResult.Fields);
            }
            else if (asyncFieldResult.Desc != null)
            {
                m_AllFieldLists[asyncFieldResult.Desc] = asyncFieldResult.Fields;
            }
            // Completion is posted rather than set here, so IsComplete becomes true only when the
            // UI dispatcher runs that item after this handler returns. Wait keeps pumping until
            // then.
            asyncFieldResult.OnComplete();

            // Rebuilds FieldList for the current descriptor, which may not be the one just
            // gathered. In that case the current descriptor's cached list, or an empty list, is
            // shown.
            OnRefreshFieldsUI();

            if (asyncFieldResult.Notifier != null)
            {
                // Posted after the completion item at the same dispatcher priority, so IsComplete
                // is already true when the notifier runs.
                DispatcherHelper.UIThread.BeginInvoke(asyncFieldResult.Notifier, asyncFieldResult);
            }
        }

        /// <summary>
        /// One gather request: it holds the descriptor, the notifier, the pinned buffer the native
        /// side fills, and the converted Fields list once the callback has run.
        /// </summary>
        public class AsyncFieldResult : IDisposable
        {
            public Action<AsyncFieldResult>
                Notifier;
            public List<ParticleField> Fields;
            public bool IsExist;
            bool _IsComplete;
            public HHBaseObject Desc;
            /// <summary>
            /// Pinned for the life of the object, so the address given to native code stays valid
            /// until Dispose or finalization frees the handle.
            /// </summary>
            GCHandle _PinnedHandle;

            /// <summary>
            /// call after passing pointer to native unmanaged code.
            /// </summary>
            public void Dispose()
            {
                _PinnedHandle.Free();
            }

            ~AsyncFieldResult()
            {
                Dispose();
            }

            /// <summary>
            /// Fixed at 128 entries; the native side receives only the array's address, not its
            /// length.
            /// </summary>
            SFieldProperties[] _FieldsArray = new SFieldProperties[128];

            public AsyncFieldResult(HHBaseObject desc, bool isExist, Action<AsyncFieldResult> onNotify)
            {
                Desc = desc;
                IsExist = isExist;
                Fields = new List<ParticleField>();
                Notifier += onNotify;
                _PinnedHandle = GCHandle.Alloc(_FieldsArray, GCHandleType.Pinned);
            }

            public void Wait()
            {
                // Pumps the dispatcher so the posted callback and _OnComplete can run on this
                // thread. It stops as soon as ProcessDispatcherPendingTasks returns false, so it
                // can return before the result is complete.
                while (!IsComplete)
                {
                    if (!ThreadDispatcher.ProcessDispatcherPendingTasks())
                    {
                        break;
                    }
                }
            }

            void _OnComplete()
            {
                IsComplete = true;
            }

            public void OnComplete()
            {
                // Posted to the UI thread so the flag changes only there, after the current
                // handler finishes.
                DispatcherHelper.UIThread.BeginInvoke(new Action(_OnComplete));
            }

            public bool IsComplete
            {
                get
                {
                    return _IsComplete;
                }
                private set
                {
                    _IsComplete = value;
                }
            }

            public IntPtr AddrOfPinnedObject()
            {
                return _PinnedHandle.AddrOfPinnedObject();
            }

            public SFieldProperties GetFieldsArray(int index)
            {
                return _FieldsArray[index];
            }
        }

        public delegate void NotifyDelegate(uint count);
        #endregion

        #region UI Events implementation
        /// <summary>
        /// Called when the descriptor fields have been gathered:
        /// - RefreshCurrentSuggestions()
        /// - notify the field listeners
        /// </summary>
        public void _OnRefresh(AsyncFieldResult res)
        {
            // Skips the whole refresh when one is already running, for example when a call is
            // nested inside one of the notifiers below.
            if (!_Refreshing)
            {
                _Refreshing = true;
                RefreshCurrentSuggestions();
                // The field-list property's notifiers are called through dynamic with that
                // property's current value after every completed refresh.
                if (m_CurrentDescriptor != null && m_CurrentDescriptor[_HboFieldName_Fields].Notifiers != null)
                {
                    dynamic x = m_CurrentDescriptor[_HboFieldName_Fields].Notifiers;
                    x.Invoke(m_CurrentDescriptor[_HboFieldName_Fields].Value);
                }
                _Refreshing = false;
            }
        }

        public void OnRefreshFieldsUI()
        {
            // FieldList is cleared and refilled in place, so any holder of this list instance sees
            // the new contents. It stays empty when there is no current descriptor or nothing is
            // cached for it yet.
            FieldList.Clear();
            if (m_CurrentDescriptor != null)
            {
                if (m_AllFieldLists.ContainsKey(m_CurrentDescriptor))
                {
                    FieldList.AddRange(m_AllFieldLists[m_CurrentDescriptor]);
                }
            }
            // callback
            if ( RefreshUI != null)
            {
                RefreshUI();
            }
        }

        /// <summary>
        /// Refresh the fields of the current layer descriptor and return their total storage size (virtual fields excluded)
        /// </summary>
        public uint OnRefreshFieldsUIAndGetTotalSize()
        {
            FieldList.Clear();
            if (m_CurrentDescriptor != null)
            {
                if (m_AllFieldLists.ContainsKey(m_CurrentDescriptor))
                {
                    FieldList.AddRange(m_AllFieldLists[m_CurrentDescriptor]);
                }
            }

            uint sum = 0;
            // Same rebuild as OnRefreshFieldsUI, but RefreshUI is not called. Virtual fields add
            // nothing: storage sizes 16, 12 (virtual) and 4 give 20.
            FieldList.ForEach((ParticleField f) =>
            {
                sum += f.IsVirtual ? 0 : f.StorageSize;
            });
            return sum;
        }
        #endregion

        #region Add field
        /// <summary>
        /// For storing current suggestions
        /// </summary>
        public List<SuggestionItem> m_CurrentSuggestionItems { get; set; }

        private void RefreshCurrentSuggestions()
        {
            // Built once per helper and then reused; later calls only pass the same list to
            // m_FieldToAdd again.
            if (m_CurrentSuggestionItems == null)
            {
                m_CurrentSuggestionItems = new List<SuggestionItem>();
                m_CurrentSuggestionItems.Add(new SuggestionItem("Color", "float4", "none"));
                m_CurrentSuggestionItems.Add(new SuggestionItem("ColorCoeff", "float4", "none"));
                
                m_CurrentSuggestionItems.Add(new SuggestionItem("Axis", "float3", "rotate"));
                m_CurrentSuggestionItems.Add(new SuggestionItem("ScalarRotationSpeed", "float", "none"));
                m_CurrentSuggestionItems.Add(new SuggestionItem("RotationSpeed", "float3", "rotate"));
                m_CurrentSuggestionItems.Add(new SuggestionItem("TextureID", "float", "none"));

                m_CurrentSuggestionItems.Add(new SuggestionItem("Rotation", "float", "none"));
                m_CurrentSuggestionItems.Add(new SuggestionItem("SizeCoeff", "float", "none"));

                m_CurrentSuggestionItems.Add(new SuggestionItem("Position", "float3", "full"));
                m_CurrentSuggestionItems.Add(new SuggestionItem("Velocity", "float3", "rotate"));
            }

            m_FieldToAdd.SetCurrentSuggestions(m_CurrentSuggestionItems);
        }

        public ParticleField m_FieldToAdd { get; set; }

        public void AddField(ParticleField nf)
        {
            // A null field or an empty name adds nothing and opens no transaction.
            if (nf == null || nf.FieldName.Count() == 0)
            {
                return;
            }

            HHBaseObject lDescriptor = m_Editor.EditableResource;
            HHBaseObjectFile _file = lDescriptor.File;
            // The transaction is opened on the file of the editor's editable resource and is ended
            // only after the list has been requested again below.
            _file.ActionManager.CreateAndRegisterGlobalTransaction("NewField", "Created new CParticleFieldDeclaration");

            using (new Scope())
            {
                // check if fields exist, and delete it
                // NOTE: fieldname + fieldtype should be more accurate check, but this looks good enough for now
                HHBaseObjectArrayLink lFieldLink = m_CurrentDescriptor[nf.m_FieldListHboFieldName].Value;
                // Only the first declaration with the same name is removed. The loop stops right
                // after, because the collection has just changed while being enumerated.
                foreach (HHBaseObjectLink link in lFieldLink)
                {
                    if (link != null && link.BaseObject != null && link.BaseObject["FieldName"].Value == nf.FieldName)
                    {
                        lFieldLink.Remove(link);
                        break;
                    }
                }

                // new bbo
                HHBaseObject bbo = AsyncBaseObjectResult.WaitingNewBaseObject(_file, "CParticleFieldDeclaration");
                {
                    // The new declaration is created synchronously, and its properties are set
                    // through dynamic accessors.
                    dynamic x = bbo["FieldName"];
                    x.Value = nf.FieldName;

                    dynamic y = bbo["FieldType"];
                    // FieldType is stored as the position of the type name within the property's
                    // GTTValues, not as the string itself.
                    y.Value = y.GTTValues.IndexOf(nf.FieldType);
                    
                    dynamic z = bbo["TransformFilter"];
                    z.Value = nf.TransformFilter;

                    // The new declaration is referenced by its full name, and the modified list is
                    // then written back to the descriptor property.
                    lFieldLink.Add(new HHBaseObjectLink(bbo.FullName));
                    m_CurrentDescriptor[nf.m_FieldListHboFieldName].Value = lFieldLink;
                }
            }

            // As removing a field does, the list is asked for again while the transaction is open.
            SetCurrentDescriptor(m_CurrentDescriptor);
            // Closes the transaction begun above. The re-gather requested just before it completes
            // later, through the native callback.
            _file.ActionManager.InvokeEndLastTransaction();
        }
        #endregion
    }
}
