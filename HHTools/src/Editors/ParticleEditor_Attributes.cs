/*
 * Keeps a list of attribute rows in step with the particle effect's declaration object and offers
 * backdrop choices for sampler rows. Notifiers on the declaration's AttributeList and SamplerList
 * fields call UpdateFromSource, which rebuilds the rows in FillAttributeListFromObjects; that ends
 * by calling RefreshBackdropInstances. RefreshBackdropInstances reads the editor's mapping arrays
 * and the backdrops-to-spawn tree to give each row its choice list and selected index. Combo
 * selections, AddAttribute and drops write back into the base objects, mostly inside transactions.
 * Rows exist only after OnGameLoaded or UpdateFromSource has set DeclarationList, and Dispose
 * unhooks the declaration notifiers and disposes every row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Utils;
using System.Linq;
using HHTools.Data;
using HHTools.Utils;
using HHDock;
 
namespace HHTools.Editors
{
    public partial class ParticleEditor_Attributes : HHDock.DockWindow, IDisposable, INotifyPropertyChanged
    {
        #region PropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Properties
        /// <summary>
        /// Root of the backdrop tree that RecFindBackdropList and RecFindTargetNode walk; it is set
        /// once in the constructor.
        /// </summary>
        private SceneLayers3DList Backdrop3dToSpawn;
        /// <summary>
        /// The effect's declaration object whose AttributeList and SamplerList fields drive the
        /// rows; it stays null until OnGameLoaded or UpdateFromSource sets it.
        /// </summary>
        public HHBaseObject DeclarationList { get; set; }
        /// <summary>
        /// Rows in a fixed order: one per non-null declaration link first, then the sampler rows,
        /// as FillAttributeListFromObjects arranges them.
        /// </summary>
        public List<AttributeDefinition> AttributeList { get; set; }
        public ParticleEditor Editor { get; set; }
        public DelegateCommand<AttributeDefinition> AddAttributeCommand { get; set; }
        public DelegateCommand ResetAllAttributesCommand { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Each of these choice lists starts with an empty placeholder entry shown as "{None}".
        /// Every refresh replaces them and disposes the old lists.
        /// </summary>
        public List<BackdropInstanceDefinition> Model3DBackdropInstances { get; set; }
        public List<BackdropInstanceDefinition> AnimTrackBackdropInstances { get; set; }
        public List<BackdropInstanceDefinition> VectorFieldBackdropInstances { get; set; }
        #endregion
        #region Construction

        public ParticleEditor_Attributes(ParticleEditor ed)
        {
            // The commands are assigned before DataContext is set, so bindings read non-null
            // values; these auto-properties raise no change notification.
            AddAttributeCommand = new DelegateCommand<AttributeDefinition>(AddAttribute);
            ResetAllAttributesCommand = new DelegateCommand(ResetAllAttributes);
    
            Editor = ed;

            InitializeComponent();
            DataContext = this;
            AttributeList = new List<AttributeDefinition>();

            //bind event to on backdrop3d to spawn changed
            Backdrop3dToSpawn = Editor.ToolLayers.m_NodeEditor.Backdrop.Backdrops3DToSpawn;
            // The field notifier and the node's ChildNotifier both lead to
            // OnBackdrop3dToSpawnChanged. ChildNotifier is assigned rather than added, so it
            // replaces any handler already there.
            Backdrop3dToSpawn.BaseObject["Backdrops3DToSpawn"].Notifiers += OnBackdrop3dToSpawnChanged;
            Backdrop3dToSpawn.ChildNotifier = OnBackdrop3dToSpawnChanged;
        }

        /// <summary>
        /// Depth-first pre-order walk. Every descendant whose runtime type is T gets an entry. The
        /// walk also recurses below matches, so nested T nodes are listed too.
        /// </summary>
        private void RecFindBackdropList<T>(AbstractNode root, List<BackdropInstanceDefinition> bgList)
        {
            foreach (AbstractNode it in root.Childs)
            {
                if (it is T)
                {
                    bgList.Add(new BackdropInstanceDefinition(it.BaseObject));
                }
                RecFindBackdropList<T>(it, bgList);
            }
        }

        /// <summary>
        /// Accepts null because the three choice lists are still null before the first refresh.
        /// </summary>
        private static void DisposeBackdropList(List<BackdropInstanceDefinition> list)
        {
            if (list == null) return;
            foreach (var d in list)
                d.Dispose();
        }

        /// <summary>
        /// Runs in three stages. It looks up each row's mapping object, rebuilds the three choice
        /// lists from the backdrop tree, then gives each row a list by handler name and selects the
        /// entry that the mapping's target link points at.
        /// </summary>
        public void RefreshBackdropInstances()
        {
            var baseObjectList = new List<HHBaseObject>();
            var baseObjectKeyList = new List<string>();
            foreach (var it in AttributeList)
            {
                string childKey = "";
                // baseObjectList and baseObjectKeyList stay parallel to AttributeList by index i.
                // Rows with no mapping get null and "".
                var baseObject = GetBackdropToSamplerObject(it.BaseObject, out childKey);
                baseObjectList.Add(baseObject);
                baseObjectKeyList.Add(childKey);
            }

            {
                var list = new List<BackdropInstanceDefinition>();
                // Index 0 is always the placeholder, so a selected index of 0 means no target.
                list.Add(new BackdropInstanceDefinition());
                RecFindBackdropList<Model3DNode>(Backdrop3dToSpawn, list);
                // The old list is disposed only after the new one is built. Disposing unhooks the
                // LayerName notifiers of its entries.
                DisposeBackdropList(Model3DBackdropInstances);
                Model3DBackdropInstances = list;
            }
            {
                var list = new List<BackdropInstanceDefinition>();
                list.Add(new BackdropInstanceDefinition());
                RecFindBackdropList<AnimTrackNode>(Backdrop3dToSpawn, list);
                DisposeBackdropList(AnimTrackBackdropInstances);
                AnimTrackBackdropInstances = list;
            }
            {
                var list = new List<BackdropInstanceDefinition>();
                list.Add(new BackdropInstanceDefinition());
                RecFindBackdropList<VectorFieldNode>(Backdrop3dToSpawn, list);
                DisposeBackdropList(VectorFieldBackdropInstances);
                VectorFieldBackdropInstances = list;
            }
            {
                // Rows whose handler is none of the three samplers get this list, which holds only
                // the placeholder.
                var defaultList = new List<BackdropInstanceDefinition>();
                defaultList.Add(new BackdropInstanceDefinition());

                int i = 0;
                foreach (var it in AttributeList)
                {
                    if (it.BaseObject.HandlerName == "CParticleSamplerShape")
                        it.BackdropInstances = Model3DBackdropInstances;
                    else if(it.BaseObject.HandlerName == "CParticleSamplerAnimTrack")
                        it.BackdropInstances = AnimTrackBackdropInstances;
                    else if (it.BaseObject.HandlerName == "CParticleSamplerProceduralTurbulence")
                        it.BackdropInstances = VectorFieldBackdropInstances;
                    else
                        it.BackdropInstances =defaultList;


                    // Tells bindings the row's list changed before its index is set, so the index
                    // applies to the new list.
                    it.OnPropertyChanged("BackdropInstances");
                    var bo = baseObjectList[i];
                    bool bFoundIndex = false;
                    if (bo != null)
                    {
                        var lnk = bo[baseObjectKeyList[i]].Value as HHBaseObjectLink;
                        // With no HHBaseObjectLink in the target field the index is 0. Otherwise
                        // the linked object is searched in the row's list: a link to the second
                        // Model3DNode found gives 2, since the placeholder is at 0. A link with a
                        // null BaseObject matches the placeholder and gives 0. A target that is
                        // not listed gives -1.
                        int backdropIndex = lnk == null ? 0 : it.BackdropInstances.FindIndex(x => x.BaseObject == lnk.BaseObject);
                        if (backdropIndex != -1)
                        {
                            it.BackdropInstanceIndex = backdropIndex;
                            it.OnPropertyChanged("BackdropInstanceIndex");
                            bFoundIndex = true;
                        }
                    }
                    // Reached when the row has no mapping or its target is not in the list; the
                    // row shows the placeholder.
                    if (!bFoundIndex)
                    {
                        it.BackdropInstanceIndex = 0;
                        it.OnPropertyChanged("BackdropInstanceIndex");
                    }
                    ++i;
                }
            }
        }

        /// <summary>
        /// returns the sampler object, and writes the target key
        /// </summary>
        private HHBaseObject GetBackdropToSamplerObject(HHBaseObject bo, out string outChildKey)
        {
            // Searches the shape, anim-track and vector-field mapping arrays in that order. The
            // first mapping whose source link points at bo wins, and outChildKey names that
            // mapping's target field. It returns null and "" when nothing matches.
            var BackdropToShapeSamplerMapping = Editor.NativeEditor["BackdropToShapeSamplerMapping"].Value as HHBaseObjectArrayLink;
            foreach (HHBaseObjectLink it in BackdropToShapeSamplerMapping)
            {
                HHBaseObjectLink lnk = it.BaseObject["SourceSamplerShape"].Value;
                if (lnk.BaseObject == bo)
                {
                    
                    outChildKey = "TargetModel";
                    return it.BaseObject;
                }
            }

            var BackdropToAnimTrackSamplerMapping = Editor.NativeEditor["BackdropToAnimTrackSamplerMapping"].Value as HHBaseObjectArrayLink;
            foreach (HHBaseObjectLink it in BackdropToAnimTrackSamplerMapping)
            {
                HHBaseObjectLink lnk = it.BaseObject["SourceSamplerAnimTrack"].Value;
                if (lnk.BaseObject == bo)
                {
                    outChildKey = "TargetAnimTrack";
                    return it.BaseObject;
                }
            }
            var BackdropToVectorFieldSamplerMapping = Editor.NativeEditor["BackdropToVectorFieldSamplerMapping"].Value as HHBaseObjectArrayLink;
            foreach (HHBaseObjectLink it in BackdropToVectorFieldSamplerMapping)
            {
                HHBaseObjectLink lnk = it.BaseObject["SourceSamplerVectorField"].Value;
                if (lnk.BaseObject == bo)
                {
                    outChildKey = "TargetVectorField";
                    return it.BaseObject;
                }
            }
            outChildKey = "";
            return null;
        }

        /// <summary>
        /// Depth-first pre-order search for the first node of type T whose BaseObject is the same
        /// reference as bgDef's. It returns null if there is none.
        /// </summary>
        private AbstractNode RecFindTargetNode<T>(AbstractNode root, BackdropInstanceDefinition bgDef)
        {
            foreach (AbstractNode it in root.Childs)
            {
                if (it is T && bgDef.BaseObject == it.BaseObject)
                {
                    return it;
                }
                var node = RecFindTargetNode<T>(it, bgDef);
                if (node != null) return node;
            }
            return null;
        }
        /// <summary>
        /// Selection handler for a row's combo box. The Tag holds the object that the mappings'
        /// source links point at, which leads to the mapping and its target key.
        /// </summary>
        private void OnTargetModelChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            var backdropToSamplerBo = cb.Tag as HHBaseObject;
            if (backdropToSamplerBo != null)
            {
                string childKey = "";
                var bo = GetBackdropToSamplerObject(backdropToSamplerBo, out childKey);
                if (bo != null)
                {
                    // Only the first added item is used. An empty AddedItems, as when the
                    // selection is cleared, changes nothing.
                    if (e.AddedItems.Count > 0)
                    {
                        var tg = e.AddedItems[0] as BackdropInstanceDefinition;
                        // The placeholder is recognised by its display name. Writing an empty link
                        // clears the mapping's target.
                        if (tg.Name == "{None}")
                        {
                            bo[childKey].Value = new HHBaseObjectLink();
                        }
                        else
                        {
                            // The target key picks the node type to search, matching the list this
                            // row got in RefreshBackdropInstances.
                            AbstractNode node = null;
                            if (childKey == "TargetModel")
                                node = RecFindTargetNode<Model3DNode>(Backdrop3dToSpawn, tg);
                            else if (childKey == "TargetAnimTrack")
                                node = RecFindTargetNode<AnimTrackNode>(Backdrop3dToSpawn, tg);
                            else if (childKey == "TargetVectorField")
                                node = RecFindTargetNode<VectorFieldNode>(Backdrop3dToSpawn, tg);
                            
                            if (node != null)
                            {
                                var lnk = bo[childKey].Value as HHBaseObjectLink;
                                // The field is written only when the target differs, so
                                // re-selecting the already linked node during a refresh writes
                                // nothing.
                                if(lnk == null || lnk.BaseObject != node.BaseObject)
                                    bo[childKey].Value = new HHBaseObjectLink(node.BaseObject.FullName);
                            }
                        }
                    }
                }
            }
        }

        private void OnComboboxBackdropRefresh()
        {
            RefreshBackdropInstances();
        }
        ~ParticleEditor_Attributes()
        {
            Dispose();
        }
        #endregion

        #region OnAttributeListChanges

        /// <summary>
        /// Takes the current effect's declaration object and hooks UpdateFromSource to both list
        /// fields, then builds the rows and the backdrop choices. If the object is null,
        /// FillAttributeListFromObjects returns false, but the backdrop refresh still runs over the
        /// existing rows.
        /// </summary>
        public void OnGameLoaded()
        {
            DeclarationList = Editor.ToolLayers.m_ParticleEffect.AttributeList;
            if (DeclarationList != null)
            {
                DeclarationList["AttributeList"].Notifiers += UpdateFromSource;
                DeclarationList["SamplerList"].Notifiers += UpdateFromSource;
            }


            FillAttributeListFromObjects();
            RefreshBackdropInstances();
        }

        /// <summary>
        /// Fits the refresh to the notifier signature.
        /// </summary>
        private bool OnBackdrop3dToSpawnChanged(object value)
        {
            RefreshBackdropInstances();
            return true;
        }
        /// <summary>
        /// Removes the notifiers on the declaration's two list fields and on the shape mapping
        /// field, then disposes and clears all rows.
        /// </summary>
        public void Dispose()
        {
            if (DeclarationList!= null)
            {
                DeclarationList["SamplerList"].Notifiers -= UpdateFromSource;
                DeclarationList["AttributeList"].Notifiers -= UpdateFromSource;
            }
            Editor.NativeEditor["BackdropToShapeSamplerMapping"].Notifiers -= UpdateFromSource;
            foreach (var it in AttributeList)
            {
                it.Dispose();
            }
            AttributeList.Clear();   
        }
        /// <summary>
        /// Re-entrancy guard held during FillAttributeListFromObjects. A notifier that fires during
        /// the rebuild returns early instead of recursing.
        /// </summary>
        bool _AttributeUpdating = false;

        /// <summary>
        /// Compares by reference; the overload below does the same over a link array.
        /// </summary>
        private bool _ContainBaseObjectInList(List<AttributeDefinition> array, HHBaseObject baseObject)
        {
            foreach (var it in array)
            {
                if (it.BaseObject == baseObject)
                    return true;
            }
            return false;
        }


        private bool _ContainBaseObjectInList(HHBaseObjectArrayLink array, HHBaseObject baseObject)
        {
            foreach (HHBaseObjectLink link in array)
            {
                if (link.BaseObject == baseObject) return true;
            }
            return false;
        }
        /// <summary>
        /// Returns false and does nothing while a rebuild runs or when there is no declaration
        /// object. Declaration rows are put in declList order, skipping null links. Sampler rows
        /// follow at declCount + i, and leftover rows are removed. Then backgrounds alternate and
        /// the backdrop choices refresh. The items control refreshes only when something changed.
        /// </summary>
        public bool FillAttributeListFromObjects()
        {
            if (_AttributeUpdating || DeclarationList == null)
                return false;

            _AttributeUpdating = true;
            // Starts true if the items control already has a refresh pending.
            bool requireRefresh = _CustomAttributes.Items.NeedsRefresh;
            using (new Scope())
            {
                var declList = DeclarationList["AttributeList"].Value as HHBaseObjectArrayLink;
                var declListSampler = DeclarationList["SamplerList"].Value as HHBaseObjectArrayLink;

                int declCount = declList.Count;
                int declSamplerCount = declListSampler.Count;
                int skipped = 0;

                for (int i = 0; i < declList.Count; i++)
                {
                    if (declList[i].BaseObject == null) { skipped++; continue; }
                    // k is the row position once null links are skipped. With declList = [A, null,
                    // B] and i = 2, skipped is 1, so B belongs at row 1.
                    int k = i - skipped;
                    if(!_ContainBaseObjectInList(AttributeList, declList[i].BaseObject))
                    {
                        var def = new AttributeDeclaration(Editor, this, declList[i].BaseObject);
                        // If the list is still shorter than k, the entry is appended; otherwise it
                        // is inserted so it lines up with declList[i].
                        if (AttributeList.Count <= k)
                        {
                            AttributeList.Add(def);
                        }
                        else
                            AttributeList.Insert(k, def);
                        requireRefresh = true;
                    }
                    else if (AttributeList[k].BaseObject != declList[i].BaseObject)
                    {
                        // The declared object is already in the list but at another index. Its
                        // entry is rebuilt at k and keeps its F1..F4 current values. The values
                        // stay 0 if the old entry was not an AttributeDeclaration.
                        float f, f2, f3, f4;
                        f = f2 = f3 = f4 = 0f;
                        var def = new AttributeDeclaration(Editor, this, declList[i].BaseObject);
                        // Example: rows [B, A] and declList [A, B]. At i = 0 the row is B, so the
                        // old A row at j = 1 is removed and a new A is inserted at 0, giving [A,
                        // B]. At i = 1 row 1 is B and nothing changes.
                        for (int j = 0; j < AttributeList.Count; j++)
                        {
                            if (AttributeList[j].BaseObject == declList[i].BaseObject)
                            {
                                if (AttributeList[j] is AttributeDeclaration)
                                {
                                    f = (AttributeList[j] as AttributeDeclaration).CurrentValueF1;
                                    f2 = (AttributeList[j] as AttributeDeclaration).CurrentValueF2;
                                    f3 = (AttributeList[j] as AttributeDeclaration).CurrentValueF3;
                                    f4 = (AttributeList[j] as AttributeDeclaration).CurrentValueF4;
                                }
                                AttributeList[j].Dispose();
                                AttributeList.RemoveAt(j);
                                break;
                            }
                        }
                        AttributeList.Insert(k, def);
                        if (AttributeList[k] is AttributeDeclaration)
                        {
                            (AttributeList[k] as AttributeDeclaration).CurrentValueF1 = f;
                            (AttributeList[k] as AttributeDeclaration).CurrentValueF2 = f2;
                            (AttributeList[k] as AttributeDeclaration).CurrentValueF3 = f3;
                            (AttributeList[k] as AttributeDeclaration).CurrentValueF4 = f4;
                        }
                        requireRefresh = true;

                    }
                }
                // declCount now counts only non-null declarations, which is the index where
                // sampler rows start. Three declarations with one null put the first sampler at
                // row 2.
                declCount -= skipped;
                for (int i = 0; i < declListSampler.Count; i++)
                {
                    var index = declCount + i;


                    // Tells whether a row already exists at this sampler's index.
                    bool containsItem = index < AttributeList.Count;

                    // A row is replaced when it is missing or holds a different object. The old
                    // row is disposed before it is overwritten.
                    if (!containsItem ||
                        AttributeList[index].BaseObject != declListSampler[i].BaseObject)
                    {
                        if (containsItem)
                            AttributeList[index].Dispose();

                        var boItem = declListSampler[i].BaseObject;
                        if(boItem != null) 
                        {
                            var def = new AttributeSampler(
                                Editor, this, boItem);
                            if (containsItem)
                            {
                                AttributeList[index] = def;
                            }
                            else
                                AttributeList.Add(def);
                        }
                        requireRefresh = true;
                    }
                }
                // Removes rows past the declarations and samplers. --i keeps i on the same index
                // after RemoveAt shifts the later rows down.
                for (int i = declCount + declSamplerCount; i < AttributeList.Count; i++)
                {
                    AttributeList[i].Dispose();
                    AttributeList.RemoveAt(i);
                    --i;
                    requireRefresh = true;
                }

                // Even rows get a white brush at 5% opacity and odd rows stay transparent: row 0
                // is tinted, row 1 is clear.
                var trans = Brushes.Transparent;
                var p = new SolidColorBrush(Colors.White);
                p.Opacity = 0.05;
                for (int i = 0; i < AttributeList.Count; i++)
                {
                    AttributeList[i]._Background = (i % 2) == 1 ? trans : p;
                }
            }
            // Runs after the rebuild so the parallel lists built in RefreshBackdropInstances match
            // the final rows.
            OnComboboxBackdropRefresh();
            if (requireRefresh)
            {
                // Needed because List<T> raises no collection-change notifications, so the control
                // cannot see the changes by itself.
                _CustomAttributes.Items.Refresh();
            }         
            _AttributeUpdating = false;
            return true;
        }
        /// <summary>
        /// Re-reads the declaration object before rebuilding. Afterwards it atomically decrements
        /// the shared UpdateEditors counter when it is above zero.
        /// </summary>
        private bool UpdateFromSource(object newValue)
        {
            DeclarationList = Editor.ToolLayers.m_ParticleEffect.AttributeList;
            FillAttributeListFromObjects();
            if (DispatcherHelper.PKThread !=null && DispatcherHelper.PKThread.UpdateEditors > 0)
                System.Threading.Interlocked.Decrement(ref DispatcherHelper.PKThread.UpdateEditors);
            return true;
        }
        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
        /// <summary>
        /// The new declaration goes right after attr. An attr not in the list gives IndexOf -1, so
        /// ix becomes 0 and is then set to Count. Example: attr at row 2 gives ix 3. If ix is not
        /// below attrArray.Count, the link is appended.
        /// </summary>
        public void AddAttribute(AttributeDefinition attr)
        {
            int ix = AttributeList.IndexOf(attr);
            ix++;
            if (ix == 0)
            {
                ix = AttributeList.Count;
            }

            var file = DeclarationList.File;
            // Creating the object and editing the list form one transaction, closed by
            // InvokeEndLastTransaction at the end.
            file.ActionManager.CreateAndRegisterGlobalTransaction(
            "NewAttribute", "Created new CParticleAttributeDeclaration", null);
            var obj = AsyncBaseObjectResult.WaitingNewBaseObject(file, "CParticleAttributeDeclaration");
            HHBaseObjectField lstField = DeclarationList["AttributeList"];
            var attrArray = lstField.Value as HHBaseObjectArrayLink;

            {
                // Default maxima: F1 gets the scalar 1.0, and F2, F3 and F4 get 2-, 3- and
                // 4-component vectors of 1.0. One growing list is copied at each size; the integer
                // block below does the same with 10.
                var lst = new HHBaseObjectVector<float>();
                float f = 1.0f;
                lst.Add(f);
                obj["MaxValueF1"].Value = lst[0];
                lst.Add(f);
                obj["MaxValueF2"].Value = new HHBaseObjectVector<float>(lst);
                lst.Add(f);
                obj["MaxValueF3"].Value = new HHBaseObjectVector<float>(lst);
                lst.Add(f);
                obj["MaxValueF4"].Value = new HHBaseObjectVector<float>(lst);
            }
            {
                var lst = new HHBaseObjectVector<int>();
                int i = 10;
                lst.Add(i);
                obj["MaxValueI1"].Value = lst[0];
                lst.Add(i);
                obj["MaxValueI2"].Value = new HHBaseObjectVector<int>(lst);
                lst.Add(i);
                obj["MaxValueI3"].Value = new HHBaseObjectVector<int>(lst);
                lst.Add(i);
                obj["MaxValueI4"].Value = new HHBaseObjectVector<int>(lst);
            }
            obj["HasMin"].Value = true;
            obj["HasMax"].Value = true;
            obj["AttributeName"].Value = HHTools.Utils.Tools.GetNextNumberedPropertyName("CustomAttribute_", "AttributeName", attrArray);

            if (ix >= 0 && ix < attrArray.Count)
            {
                attrArray.Insert(ix, new HHBaseObjectLink(obj.FullName));
            }
            else
                attrArray.Add(new HHBaseObjectLink(obj.FullName));
            // The changed array is written back through the field's Value setter rather than left
            // changed in place.
            lstField.Value = attrArray;
            ResetAttributesToCurrentValues();
            file.ActionManager.InvokeEndLastTransaction();
        }

        /// <summary>
        /// Each row restores its own defaults through OnAttributeReset.
        /// </summary>
        public void ResetAllAttributes()
        {
            foreach (var it in AttributeList)
            {
                it.OnAttributeReset();
            }
        }
        /// <summary>
        /// Assigns each declaration's four current values to themselves so they pass through the
        /// setters again, then calls UpdateCurrentValues. Sampler rows are skipped.
        /// </summary>
        public void ResetAttributesToCurrentValues()
        {
            foreach (var it in AttributeList)
            {
                if (it is AttributeDeclaration)
                {
                    (it as AttributeDeclaration).CurrentValueF1 = (it as AttributeDeclaration).CurrentValueF1;
                    (it as AttributeDeclaration).CurrentValueF2 = (it as AttributeDeclaration).CurrentValueF2;
                    (it as AttributeDeclaration).CurrentValueF3 = (it as AttributeDeclaration).CurrentValueF3;
                    (it as AttributeDeclaration).CurrentValueF4 = (it as AttributeDeclaration).CurrentValueF4;
                    (it as AttributeDeclaration).UpdateCurrentValues();
                }
            }
        }

        #endregion
        #region Button event Handler

        private void OnButtonSetAsDefault(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement el = sender as FrameworkElement;
            // The clicked element's Tag holds the row to reset.
            var attr = el.Tag as AttributeDefinition;
            attr.OnAttributeReset();
            
        }
        #endregion

        #region Drag handling
        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Only data offered as ParticleNode is accepted, and only as a copy.
            if (e.Data.GetDataPresent(typeof(ParticleNode)))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
                e.Effects = DragDropEffects.None;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ParticleNode)))
            {
                // Only data that is actually a ParticleSampler goes on; any other ParticleNode is
                // ignored.
                var src = e.Data.GetData(typeof(ParticleNode)) as ParticleSampler;
                if (src == null) return;

                var ED = src.BaseObject.File.ActionManager;
                ED.CreateAndRegisterGlobalTransaction("Drop", "Drop Node :"+src.Name);

                // Detaching the node, adding its link to SamplerList, writing the field back and
                // refreshing the parent's properties all form one "Drop" transaction.
                src.ParentNode.DetachNode(src);
                string dropTo = src.BaseObject.FullName;
                var jntArr =  DeclarationList["SamplerList"].Value as HHBaseObjectArrayLink;
                jntArr.Add(new HHBaseObjectLink(dropTo));
                DeclarationList["SamplerList"].Value = jntArr;
                src.ParentNode.FillProperties();

                ED.InvokeEndLastTransaction();
            }
        }

        #endregion

        #region Attribute Sampler 
        //clicking an attribute sampler selects its target node
        private void OnAttributeSamplerMouseDown(object sender, 
            MouseButtonEventArgs e)
        {
            FrameworkElement el = sender as FrameworkElement;
            var attrSampler = el.Tag as AttributeSampler;
            var bo = attrSampler.BaseObject;
            if (bo == null) return;
            var root = Editor.ToolLayers.m_ParticleEffect.Attributes;
            // Looks for the top-level node under the effect's Attributes whose base object is the
            // row's. If it has exactly one ParticleNode child, that child is selected instead.
            foreach (ParticleNode it in root.Childs)
            {
                if (it.BaseObject == bo)
                {
                    ParticleNode nd = it;
                    if (nd.Childs.Count == 1)
                    {
                        ParticleNode attrNode = nd.Childs[0] as ParticleNode;
                        if (attrNode != null)
                            nd = attrNode;
                    }

                    Editor.ToolLayers.ClearAndSelectNode(nd);
                    return;
                }
            }
        }
        #endregion     

        #region Backdrop instance
        /// <summary>
        /// Combo-box entry that wraps a backdrop node's base object, or null for the placeholder.
        /// Name follows LayerName through a notifier that Dispose removes; the finalizer also calls
        /// Dispose.
        /// </summary>
        public class BackdropInstanceDefinition : IDisposable, INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// A real entry shows the object's LayerName; the placeholder shows "{None}", which
            /// OnTargetModelChanged checks for.
            /// </summary>
            public string Name
            {
                get
                {
                    if (BaseObject != null)
                        return BaseObject["LayerName"].Value;
                    return "{None}";
                }
            }
            public HHBaseObject BaseObject { get; set; }

            public BackdropInstanceDefinition()
            {
                BaseObject = null;
            }
            ~BackdropInstanceDefinition()
            {
                Dispose();
            }
            public void Dispose()
            {
                if (BaseObject != null)
                    BaseObject["LayerName"].Notifiers -= OnLayerNameChanged;
            }
            /// <summary>
            /// Hooks LayerName so renames raise a Name change. Each hooked entry must be disposed
            /// to remove the handler.
            /// </summary>
            public BackdropInstanceDefinition(HHBaseObject baseObject)
            {
                BaseObject = baseObject;
                if (BaseObject != null)
                    BaseObject["LayerName"].Notifiers += OnLayerNameChanged;
            }
            private bool OnLayerNameChanged(object newValue)
            {
                OnPropertyChanged("Name");
                return true;
            }
        }
        #endregion
    }
}
