/*
 * Models the rows of a mesh editor's tree view. AbstractNode wraps an HHBaseObject in a
 * WPF-bindable node with a child collection, commands, expansion and selection state, visibility,
 * error flags and timeline-track hooks. MeshNode forwards selection to the native editor.
 * GeneratedContentNode rebuilds its children from the model resource tied to the editor's resource
 * path, and rebuilds again whenever the "HmlFactory" field notifies. Nodes share state along the
 * ParentNode chain: the updating flag is inherited by descendants, and selecting a child arms a
 * parent-side reselection that runs when updating ends. Teardown goes through Dispose for a node
 * and DisposeNodes for its subtree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using HHTools.Data;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;

namespace HHTools.Editors
{
    /// <summary>
    /// Base node for every tree row. It implements ITrack through public wrappers that call the
    /// overridable underscore methods, so subclasses change timeline behaviour by overriding those
    /// methods.
    /// </summary>
    public class AbstractNode : DependencyObject, System.ComponentModel.INotifyPropertyChanged, HHTools.Controls.Timeline.ITrack, IDisposable
    {
        public HHTools.Utils.DelegateCommand<AbstractNode> ExpandAllCommand { get; set; }
        public HHTools.Utils.DelegateCommand<AbstractNode> CollapseAllCommand { get; set; }
        public HHTools.Utils.DelegateCommand DeleteCommand { get; set; }
        public HHTools.Utils.DelegateCommand CopyCommand { get; set; }
        public HHTools.Utils.DelegateCommand<AbstractNode> DuplicateCommand { get; set; }
        public HHTools.Utils.DelegateCommand<AbstractNode> PasteCommand { get; set; }
        public HHTools.Utils.DelegateCommand<AbstractNode> DocumentationCommand { get; set; }
        public HHTools.Utils.DelegateCommand<RoutedEventArgs> DropEventHandler { get; set; }
        public bool IsDraggable;

        /// <summary>
        /// Backing delegate for PropertyChanged, invoked by OnPropertyChanged.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler propChanged;

        public virtual bool IsKindOfLayerType()
        {
            return (((this is ParticleLayer) || (this is ParticleFolder)) || (this is DecalLayer) || (this is SoundLayer));
        }

        public virtual bool IsKindOfLayerFolderType()
        {
            return ((this is ParticleFolder) || (this is LayerGroups));
        }

        /// <summary>
        /// The add and remove accessors use a compare-and-swap retry loop. Each reads the current
        /// delegate, builds the combined or reduced delegate, and stores it only if the field still
        /// holds what was read, so two threads subscribing at once cannot lose each other's
        /// handler.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                do
                {
                    System.ComponentModel.PropertyChangedEventHandler b = propChanged;
                    System.ComponentModel.PropertyChangedEventHandler c = (System.ComponentModel.PropertyChangedEventHandler)Delegate.Combine(b, value);
                    // CompareExchange returns the value that was in the field before the call;
                    // equality with b means no other thread changed it in between, so the write
                    // took effect.
                    if (b == System.Threading.Interlocked.CompareExchange(ref propChanged, c, b))
                        break;
                }
                while (true);
            }
            remove
            {
                do
                {
                    System.ComponentModel.PropertyChangedEventHandler b = propChanged;
                    System.ComponentModel.PropertyChangedEventHandler c = (System.ComponentModel.PropertyChangedEventHandler)Delegate.Remove(b, value);
                    if (b == System.Threading.Interlocked.CompareExchange(ref propChanged, c, b))
                        break;
                }
                while (true);
            }
        }

        public void OnPropertyChanged(String propertyName)
        {
            if (propChanged != null)
                this.propChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each node gets a fresh GUID key. cEd must not be null, because the Delete, Copy and
        /// ExpandedChanged commands are bound directly to its methods. OnLoaded is virtual and runs
        /// last, so an override executes before any derived constructor body has set its own
        /// fields.
        /// </summary>
        public AbstractNode(AbstractNode parent, HHBaseObject associatedObject, ComEditor cEd)
        {
            m_Key = System.Guid.NewGuid().ToString();
			IsDestroyed = false;

            this.BaseObject = associatedObject;
            DropEventHandler = new HHTools.Utils.DelegateCommand<RoutedEventArgs>(OnDrop);
			this.ParentNode = parent;
            // Depth is counted from the root: a node with no parent is level 0, its child is level
            // 1 and a grandchild is level 2.
            if (this.ParentNode != null)
                Level = this.ParentNode.Level + 1;
            else
                Level = 0;
            m_ComEditor = cEd;
            _IsExpanded = false;
            Childs = new ObservableCollection<AbstractNode>();

            DeleteCommand = new HHTools.Utils.DelegateCommand(m_ComEditor.DelegateDelete);
            PasteCommand = new HHTools.Utils.DelegateCommand<AbstractNode>(OnPaste);
            ExpandAllCommand = new HHTools.Utils.DelegateCommand<AbstractNode>(OnExpandAll);
            CollapseAllCommand = new HHTools.Utils.DelegateCommand<AbstractNode>(OnCollapseAll);
            DocumentationCommand = new HHTools.Utils.DelegateCommand<AbstractNode>(OnGoToWiki);
            CopyCommand = new HHTools.Utils.DelegateCommand(m_ComEditor.DelegateCopy);
            DuplicateCommand = new HHTools.Utils.DelegateCommand<AbstractNode>(OnDuplicate);
            ExpandedChangedCommand = new HHTools.Utils.DelegateCommand<AbstractNode>(m_ComEditor.DelegateExpandedChanged);

            OnLoaded();
        }

        /// <summary>
        /// Depth-first broadcast: each node passes the notification on to all of its children.
        /// </summary>
        public virtual void OnGameLoaded()
        {
            foreach (var c in Childs)
                c.OnGameLoaded();
        }

        /// <summary>
        /// Subscribes OnMinificationChanged to the base object's minification notifier, at most
        /// once. Delegates to the same target and method compare equal, so calling OnLoaded again
        /// does not add a second handler. Nothing is subscribed when there is no base object or
        /// when OverrideMinification is set.
        /// </summary>
        public virtual void OnLoaded()
        {
            if (BaseObject != null && !OverrideMinification)
            {
                var func = BaseObject.MinificationNotifier;
                var newFunc = new Action<HHBaseObject.EMinificationMode>(OnMinificationChanged);
                if (func == null || func.GetInvocationList() == null || !func.GetInvocationList().Contains(newFunc))
                    BaseObject.MinificationNotifier += newFunc;
            }
        }

		/// <summary>
		/// Returns true only when an attached object exists and is being destroyed or already
		/// destroyed; a node with no base object returns false.
		/// </summary>
		public bool IsAttachedBODestroyingDestroyed()
		{
			if ( BaseObject == null )
				return false;
			if ( BaseObject.IsDestroying || BaseObject.IsDestroyed )
				return true;
			return false;
		}

		public bool IsDestroyed { get; protected set; }

		/// <summary>
		/// Marks only this node as destroyed and runs the OnDispose hook. Children are left alone;
		/// DisposeNodes handles them.
		/// </summary>
		public void Dispose()
        {
			IsDestroyed = true;
			OnDispose();
        }

		/// <summary>
		/// Disposes every non-null child and then recurses into it, so the whole subtree below this
		/// node is torn down before the collection is emptied. This node itself is not disposed.
		/// </summary>
		public void DisposeNodes()
		{
			foreach (var child in Childs)
			{
                if (child == null)
                    continue;
				child.Dispose();
				child.DisposeNodes();
			}
			Childs.Clear();
		}

		/// <summary>
		/// Snapshots the old children, installs the new ones, and only then disposes the old
		/// subtrees, so the bound collection never shows disposed nodes. Every old child is
		/// disposed, so newChilds must not reuse any of them and must not be null.
		/// </summary>
		public void ReplaceChilds(List<AbstractNode> newChilds)
		{
            if (Childs == null)
                return;
			List<AbstractNode> nodesToClear = Childs.ToList();
			Childs.Clear();
			newChilds.ForEach(c => Childs.Add(c));

			foreach (var child in nodesToClear)
			{
                if (child == null)
                    continue;
				child.Dispose();
				child.DisposeNodes();
			}
            m_ComEditor.IsDirty = true;
		}

        public virtual bool DropContentBrowserItem(ContentBrowserItem contentBrowserItem, ParticleEditor_Treeview treeView) { return false; }

        public virtual bool IsContentBrowserNodeCompatible(ContentBrowserItem contentBrowserItem) { return false; }

        /// <summary>
        /// Removes the minification handler added by OnLoaded; overrides are expected to call this
        /// base version.
        /// </summary>
        public virtual void OnDispose()
        {
            if (BaseObject != null)
                BaseObject.MinificationNotifier -= OnMinificationChanged;
        }

        private bool m_IsUpdating = false;
        public AbstractNode ParentNode;
        public static Object Locked;
        protected ComEditor m_ComEditor;
        /// <summary>
        /// Backing value for the base IsVisible; starts false.
        /// </summary>
        private System.Nullable<bool> _IsVisible = false;
        private HHTools.Utils.DelegateCommand<AbstractNode> ExpandedChangedCommand;

        public string m_Key { get; set; }
        public HHBaseObject BaseObject { get; set; }
        public bool IsInEditMode { get; set; }
        public Func<Object, bool> Notifiers { get; set; }
        public bool ContainsErrors { get; set; }
        public bool ContainsWarnings { get; set; }

        /// <summary>
        /// Reads and writes go through the overridable OnGetVisibility and OnSetVisibility, so
        /// subclasses can map visibility onto their own data.
        /// </summary>
        public System.Nullable<bool> IsVisible
        {
            get { return OnGetVisibility(); }
            set { OnSetVisibility(value); }
        }

        /// <summary>
        /// Whether the node has a visibility of its own; only then does the tree show its check box.
        /// </summary>
        public virtual bool HasVisibility { get { return false; } }

        /// <summary>
        /// The base version ignores its argument and only raises IsVisible so bindings re-read the
        /// value.
        /// </summary>
        public virtual bool UpdateVisibility(object o)
        {
            OnPropertyChanged("IsVisible");
            return true;
        }

        protected virtual void OnSetVisibility(System.Nullable<bool> visibility)
        {
            _IsVisible = visibility;
            UpdateVisibility(visibility);
        }

        protected virtual System.Nullable<bool> OnGetVisibility()
        {
            return _IsVisible;
        }

        protected virtual Brush GetDefaultBackgroundColor()
        {
            BrushConverter converter = new BrushConverter();
            return (Brush)converter.ConvertFromString("#00202020");
        }

        /// <summary>
        /// Clears both flags on this node and every non-null descendant, and raises
        /// ErrorBackgroundColor on each node it visits.
        /// </summary>
        public void ClearInvalidState()
        {
            ContainsErrors = false;
            ContainsWarnings = false;
            foreach (var n in Childs)
                if (n != null)
                    n.ClearInvalidState();
            OnPropertyChanged("ErrorBackgroundColor");
        }

        /// <summary>
        /// Properties in the "Internal" category are hidden; every other category is shown.
        /// </summary>
        public static bool ShouldDisplayCategory(string categoryName)
        {
            return categoryName != "Internal";
        }

        /// <summary>
        /// Builds the property items of the base object, minus hidden categories. A node without a
        /// base object yields an empty list.
        /// </summary>
        public virtual List<PropertyItem> GetProperties()
        {
            if (BaseObject != null)
                return HBOProperties.BuildPropertyItems(BaseObject).Where(r => ShouldDisplayCategory(r.Category)).ToList();
            else
                return new List<PropertyItem>();
        }

        /// <summary>
        /// Returns null when there is nothing to show, so callers must handle a missing panel.
        /// </summary>
        public virtual Panel RefreshProperties()
        {
            List<PropertyItem> properties = GetProperties();
            if (properties.Count > 0)
                return new HHTools.PropertyGrid() { SelectedObject = properties };
            else
                return null;
        }

        public int Level { get; set; }

        public bool IsExpandable
        {
            get
            {
                if (Childs != null && Childs.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Pre-order depth-first search: this node is tested before its children, and the first
        /// match wins. node is null when the search returns false.
        /// </summary>
        public bool FindNodeFromBaseObject(HHBaseObject o, out AbstractNode node)
        {
            if (ContainsObject(o))
            {
                node = this;
                return true;
            }
            foreach (var child in Childs)
            {
                if (child != null && child.FindNodeFromBaseObject(o, out node))
                    return true;
            }
            node = null;
            return false;
        }

        public virtual bool ContainsObject(HHBaseObject o)
        {
            return BaseObject == o;
        }

        /// <summary>
        /// Only ever sets the flags; ClearInvalidState is what resets them. The return value says
        /// whether this node now holds any flag, including flags left by earlier calls. For
        /// example, a child already flagged with an Error makes its parent set ContainsErrors on a
        /// later Error call. Destroyed nodes are skipped and return false. Children are walked over
        /// a ToList snapshot, so the collection may change during the walk.
        /// </summary>
        public bool NotifyInvalidationNode(HHBaseObject o, BuildReportData.ELevel level)
        {
            if (IsDestroyed)
                return false;
            if (ContainsObject(o))
            {
                if (level == BuildReportData.ELevel.Error)
                    ContainsErrors = true;
                else if (level == BuildReportData.ELevel.Warning)
                    ContainsWarnings = true;
            }

            if (Childs != null)
            {
                foreach (var child in Childs.ToList())
                {
                    if (child != null && !child.IsDestroyed)
                    {
                        var ret = child.NotifyInvalidationNode(o, level);
                        if (ret)
                        {
                            if (level == BuildReportData.ELevel.Error)
                                ContainsErrors = true;
                            else if (level == BuildReportData.ELevel.Warning)
                                ContainsWarnings = true;
                        }
                    }
                }
            }
            OnPropertyChanged("ErrorBackgroundColor");
            return ContainsWarnings || ContainsErrors;
        }

        /// <summary>
        /// Normal mode means expanded; any other mode means collapsed. IsExpanded is raised first
        /// in every case, but the stored state and the ExpandedChanged command change only when
        /// expansion is hooked to the base object.
        /// </summary>
        protected void OnMinificationChanged(HHBaseObject.EMinificationMode mode)
        {
            OnPropertyChanged("IsExpanded");
            bool expanded = mode == HHBaseObject.EMinificationMode.Normal;
            
            if (HookExpandedStateOnBaseObjectMinificationMode)
            {
                OnExpandedChanged(expanded);
                _IsExpanded = expanded;
            }
        }

        public ContextMenu Menu { get; set; }

        public ObservableCollection<AbstractNode> Childs { get; private set; }

        protected void OnDrop(RoutedEventArgs args)
        {
        }

        /// <summary>
        /// Ending an update runs any reselection that a child selection armed meanwhile.
        /// </summary>
        public void SetIsUpdating(bool v)
        {
            m_IsUpdating = v;
            if (!v && m_NeedToSelectLastChild)
                TrySelectLastChild();
        }

        /// <summary>
        /// A node counts as updating if it or any ancestor has the flag set.
        /// </summary>
        public bool IsUpdating()
        {
            if (m_IsUpdating)
                return true;
            if (ParentNode != null)
                return ParentNode.IsUpdating();
            return false;
        }

        /// <summary>
        /// When true, the expansion state lives in BaseObject.IsExpanded rather than in
        /// _IsExpanded.
        /// </summary>
        protected bool HookExpandedStateOnBaseObjectMinificationMode = true;

        public bool IsExpanded 
        { 
            get { return GetExpanded(); }
            set { SetExpanded(value); }
        }

        protected virtual void OnExpandedChanged(bool value)
        {
            this.ExpandedChangedCommand.Execute(this);
        }

        /// <summary>
        /// Falls back to _IsExpanded when there is no base object, even in hooked mode.
        /// </summary>
        public virtual bool GetExpanded()
        {
            if (HookExpandedStateOnBaseObjectMinificationMode && BaseObject != null)
                return BaseObject.IsExpanded;
            return _IsExpanded;
        }

        /// <summary>
        /// In hooked mode only the base object is written and OnExpandedChanged is not called here.
        /// With no base object the value is dropped. Unhooked, the local field is stored and the
        /// command fires.
        /// </summary>
        public virtual void SetExpanded(bool val)
        {
            if (HookExpandedStateOnBaseObjectMinificationMode)
            {
                if (BaseObject != null)
                    BaseObject.IsExpanded = val;
            }
            else
            {
                _IsExpanded = val;
                OnExpandedChanged(_IsExpanded);
            }
        }

        /// <summary>
        /// When set, OnLoaded skips the minification subscription.
        /// </summary>
        protected bool OverrideMinification = false;

        protected bool _IsExpanded;
        bool m_NeedToSelectLastChild = false;
        public bool _IsOdd;

        /// <summary>
        /// ITrack defaults: unbounded duration, start at 0, setters that do nothing, and not a
        /// track, so IsTrackVisible is Collapsed unless overridden.
        /// </summary>
        public virtual float _GetDuration()
        {
            return float.PositiveInfinity;
        }
        public virtual float _GetStartTime()
        {
            return 0.0f;
        }

        public virtual void _SetDuration(double duration)
        {

        }
        public virtual void _SetStartTime(double startTime)
        {

        }

        public virtual bool _IsTrack()
        {
            return false;
        }

        public virtual bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            return false;
        }

        public virtual bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            return false;
        }

        public virtual bool OnDropNode(AbstractNode draggedNode, int index)
        {
            return false;
        }

        public virtual bool DetachNode(AbstractNode nodeToDetach)
        {
            return false;
        }

        public float GetDuration() 
        { 
            return _GetDuration(); 
        }

        public float GetStartTime() 
        { 
            return _GetStartTime(); 
        }

        public void SetDuration(double duration) 
        { 
            _SetDuration(duration); 
        }

        public void SetStartTime(double startTime) 
        { 
            _SetStartTime(startTime); 
        }

        public bool IsTrack() 
        { 
            return _IsTrack(); 
        }

        public Visibility IsTrackVisible
        {
            get
            {
                if (IsTrack())
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        

        /// <summary>
        /// Index in Childs of the child selected last, or -1 for none.
        /// </summary>
        int m_LastChildSelected = -1;
        /// <summary>
        /// Finds the child by reference and records its position; a node that is not a child resets
        /// the index to -1.
        /// </summary>
        public void SetChildSelected(AbstractNode node)
        {
            int i = 0;
            foreach (var n in Childs)
            {
                if (n == node)
                {
                    m_LastChildSelected = i;
                    return;
                }
                i++;
            }
            m_LastChildSelected = -1;
        }

        /// <summary>
        /// Consumes both the pending flag and the stored index. An index past the end is clamped:
        /// if index 4 was stored and 3 children remain, child 2 is selected. It is then both marked
        /// selected and given its OnSelect hook.
        /// </summary>
        public void TrySelectLastChild()
        {
            m_NeedToSelectLastChild = false;
            int id = m_LastChildSelected;    
            m_LastChildSelected = -1;
            if (Childs.Count() > 0 && id >= 0)
            {
                if (id >= Childs.Count())
                    id = Childs.Count() - 1;
                if (Childs[id] != null)
                {
                    Childs[id].IsSelected = true;
                    Childs[id].OnSelect();
                }
            }
        }

        /// <summary>
        /// Any assignment, true or false, arms the parent to reselect its last selected child when
        /// its update ends.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set 
            {
                if (ParentNode != null)
                    ParentNode.m_NeedToSelectLastChild = true;
                SetValue(IsSelectedProperty, value); 
            }

        }

        /// <summary>
        /// Registered with empty metadata, so the default is false.
        /// </summary>
        public static DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(AbstractNode), new PropertyMetadata());


        /// <summary>
        /// Write-only flag for alternating rows; changing it raises BackgroundColor.
        /// </summary>
        public bool IsOdd
        {
            set
            {
                _IsOdd = value;
                OnPropertyChanged("BackgroundColor");
            }
        }
        public Brush BackgroundColor
        {
            get
            {
                BrushConverter converter = new BrushConverter();
                if (_IsOdd)
                    return (Brush)converter.ConvertFromString("#05000000");
                else
                    return (Brush)converter.ConvertFromString("#05FFFFFF");
            }
        }
        /// <summary>
        /// Errors take precedence over warnings; with neither flag set, a third colour is used.
        /// </summary>
        public Brush ErrorBackgroundColor
        {
            get
            {
                BrushConverter converter = new BrushConverter();
                if (ContainsErrors)
                    return (Brush)converter.ConvertFromString("#FFAA0000");
                else if (ContainsWarnings)
                    return (Brush)converter.ConvertFromString("#FFAA5000");
                else
                    return (Brush)converter.ConvertFromString("#00000000");
            }
        }

        public Brush Background
        {
            get
            {
                return GetDefaultBackgroundColor();
            }
        }

        public virtual UserControl RefreshEditor()
        {
            return null;
        }

        public string Type
        {
            get { return NodeType(); }
        }
        public string Name
        {
            get { return NodeName(); }
        }
        
        /// <summary>
        /// Uses the base object's handler name, or "Unknown" when there is none.
        /// </summary>
        public virtual string NodeType()
        {
            if (BaseObject == null)
                return "Unknown";
            return BaseObject.HandlerName;
        }

        /// <summary>
        /// The icon name is derived from the type, so a GeneratedContentNode yields
        /// "GeneratedContent.med".
        /// </summary>
        public virtual string NodeIcon()
        {
            return NodeType() + ".med";
        }

        public virtual string NodeName()
        {
            return "Unknown";
        }

        public virtual void FillProperties()
        {
        }

        /// <summary>
        /// Command target: pastes into the node passed as the parameter, at the end.
        /// </summary>
        public virtual void OnPaste(AbstractNode n)
        {
            n.OnPaste();
        }

        public void OnPaste()
        {
            OnPaste(-1);
        }

        public virtual void OnPaste(int index)
        {
        }

        /// <summary>
        /// Copies n and pastes the copy into n's parent through the parent's own paste command. A
        /// node without a parent is not duplicated.
        /// </summary>
        public virtual void OnDuplicate(AbstractNode n)
        {
            if (n.ParentNode != null)
            {
                CopyCommand.Execute(n);
                n.ParentNode.PasteCommand.Execute(n.ParentNode);
            }
        }

        /// <summary>
        /// Returns the internally connected objects with the node's own base object appended last.
        /// </summary>
        public virtual List<HHBaseObject> GetConnectedObjects()
        {
            List<HHBaseObject> res = HHBaseObjectManager.Interface.GetInternalConnectedObjects(BaseObject);
            res.Add(BaseObject);
            return res;
        }

        public virtual void OnDelete()
        {
        }

        public virtual void OnSelect()
        {
        }

        public virtual void OnUnselect()
        {
        }

        public void OnExpandAll(AbstractNode n)
        {
            ExpandAll();
        }

        public void OnCollapseAll(AbstractNode n)
        {
            CollapseAll();
        }

        public void OnGoToWiki(AbstractNode n)
        {
            GoToWiki();
        }

        /// <summary>
        /// Runs the node's delete hook and arms the parent to reselect a child.
        /// </summary>
        public void OnDelete(AbstractNode n)
        {
            n.OnDelete();
            if (ParentNode != null)
                ParentNode.m_NeedToSelectLastChild = true;
        }

        /// <summary>
        /// Iterative depth-first walk using a stack, covering this node and every non-null
        /// descendant. Because children are pushed in order, siblings are visited last-first.
        /// IsExpanded is raised on each node right after the action runs.
        /// </summary>
        private void ApplyActionToAllItems(Action<AbstractNode> itemAction)
        {
            Stack<AbstractNode> frontWaitingList = new Stack<AbstractNode>();
            frontWaitingList.Push(this);

            while (frontWaitingList.Count != 0)
            {
                var current = frontWaitingList.Pop();
                itemAction(current);
                current.OnPropertyChanged("IsExpanded");
                foreach (var item in current.Childs)
                {
                    if (item != null)
                        frontWaitingList.Push(item);
                }
            }
        }

        public void ExpandAll()
        {
            ApplyActionToAllItems(item => { item.IsExpanded = true; });
        }

        public void CollapseAll()
        {
            ApplyActionToAllItems(item => { item.IsExpanded = false; });
        }
        /// <summary>
        /// Three handler names map to shared page names; any other handler name is used as the page
        /// name unchanged. The page is opened through the shell. A null BaseObject throws here.
        /// </summary>
        public virtual void GoToWiki()
        {
            String bClass = BaseObject.HandlerName;

            switch (bClass)
            {
                case "CParticleEffect":
                    bClass = "Particle_node_reference";
                    break;
                case "CNEdEditorBackdrop_List":
                    bClass = "Editor_backdrops";
                    break;
                case "CNEdEditorParticle_Data":
                    bClass = "Particle_node_reference";
                    break;
            }

            Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.example/index.php/" + bClass) { UseShellExecute = true });
        }

        /// <summary>
        /// Post-order collection: descendants are added before the node itself. For a parent of
        /// type T with one matching child, the result is [child, parent].
        /// </summary>
        public static List<T> GetAllSubParticleNodeType<T>(AbstractNode parent) where T : class
        {
            List<T> result = new List<T>();
            if (parent != null)
            {
                foreach (var child in parent.Childs)
                    result.AddRange(GetAllSubParticleNodeType<T>(child));
                if (parent is T)
                    result.Add(parent as T);
            }
            return result;
        }

        /// <summary>
        /// A negative or out-of-range index appends, and any other index inserts in place. The
        /// array is assigned back to the field so the field setter sees the change.
        /// </summary>
        public static void InsertParticleNode(HHBaseObject obj, HHBaseObject newObject, string fieldName, int index = -1)
        {
            HHBaseObjectArrayLink arraylnk = obj[fieldName].Value;
            if (index < 0 || index >= arraylnk.Count)
            {
                arraylnk.Add(new HHBaseObjectLink(newObject.FullName));
            }
            else
            {
                arraylnk.Insert(index, new HHBaseObjectLink(newObject.FullName));
            }
            obj[fieldName].Value = arraylnk;
        }

        /// <summary>
        /// Exact name match against the objects of the file.
        /// </summary>
        protected virtual bool BOContainsNameAsField(HHBaseObjectFile f, string name)
        {
            return f.Objects.Find(o => o.Name == name) != null;
        }

        /// <summary>
        /// Returns name unchanged when it is free. Otherwise it probes numbered names until one is
        /// free. "Emitter" gives prefix "Emitter_" and tries "Emitter_1", then "Emitter_2", and so
        /// on. "Emitter_007" keeps prefix "Emitter_", starts from 7 and pads to 3 digits, so
        /// "Emitter_007" fails and "Emitter_008" is tried. "Mesh12" has no underscore before its
        /// digits, so it keeps a width of 2 and tries "Mesh12_01" first.
        /// </summary>
        public static string FindNextPasteName(HHBaseObjectFile f, string name, AbstractNode node)
        {
            if (!node.BOContainsNameAsField(f, name))
                return name;

            int lastID = name.Length - 1;
            int prefIdx = lastID;
            while (prefIdx > 0 && Char.IsDigit(name[prefIdx]))
                --prefIdx;

            string prefix = name;
            int startingIdx;
            int idLen = lastID - prefIdx;
            if (idLen > 0 && name[prefIdx] == '_')
            {
                prefix = prefix.Substring(0, prefIdx + 1);
                string id = name.Substring(prefIdx + 1, idLen);
                // A digit run too large for int makes Convert.ToInt32 throw here, outside the try,
                // so the exception reaches the caller.
                startingIdx = Convert.ToInt32(id);
            }
            else
            {
                prefix += "_";
                startingIdx = 1;
            }
            string newName;
            try
            {
                do
                {
                    string sid = (startingIdx++).ToString();
                    while (sid.Length < idLen) sid = "0" + sid;
                    newName = prefix + sid;
                } while (node.BOContainsNameAsField(f, newName));
            }
            catch
            {
                // An exception raised while probing names returns the original name.
                newName = name;
            }
            return newName;
        }
    }

    /// <summary>
    /// Tree node of the mesh editor. It is built with no base object, and its parent must be a
    /// MeshNode or null.
    /// </summary>
    public class MeshNode : AbstractNode
    {
        public MeshEditor m_Editor;

        public MeshNode(MeshEditor ed, MeshNode parent)
            : base(parent, null, ed.m_ComEditor) 
        {
            m_Editor = ed;
        }

        /// <summary>
        /// Sends the native pointer of this node's object and its parent's object, or a zero
        /// pointer when there is no parent object, to the native editor's "SelectNode"
        /// asynchronously. It then records itself as the parent's last selected child. Nothing
        /// happens without a base object or a native editor.
        /// </summary>
        public override void OnSelect()
        {
            if (BaseObject != null && m_Editor.NativeEditor != null)
            {
                IntPtr ptr = new IntPtr(0x00000000);
                if (ParentNode != null && ParentNode.BaseObject != null)
                    ptr = ParentNode.BaseObject.RawNativePointer;
                m_Editor.NativeEditor.AsyncInvokeDelegate("SelectNode", new object[]{ BaseObject.RawNativePointer, ptr });
                if (ParentNode != null)
                    ParentNode.SetChildSelected(this);

            }
        }

        /// <summary>
        /// Fills every child, then marks the editor dirty.
        /// </summary>
        public override void FillProperties()
        {
            foreach (var child in Childs)
                child.FillProperties();
            m_ComEditor.IsDirty = true;
        }
    }

    /// <summary>
    /// Shows the children of a ModelNode built from the resource associated with the editor's
    /// resource path. The ModelNode itself is not added as a row; it is kept for its save-state
    /// command.
    /// </summary>
    public class GeneratedContentNode : MeshNode
    {
        public ModelNode m_ModelNode;
        /// <summary>
        /// Re-entrancy guard for FillProperties.
        /// </summary>
        bool _Updating;

        /// <summary>
        /// BaseObject is assigned after the base constructor has run, so OnLoaded saw a null object
        /// and made no minification subscription for this node. UpdateLayout is added to the
        /// "HmlFactory" field's notifiers, so the native editor must exist.
        /// </summary>
        public GeneratedContentNode(MeshEditor ed, MeshNode parent, HHBaseObject l) : base(ed, parent)
        {
            BaseObject = l;
			HHBaseObjectField ffield = m_Editor.NativeEditor["HmlFactory"];
			ffield.Notifiers = (Func<object, bool>)Delegate.Combine(ffield.Notifiers, (Func<object, bool>)UpdateLayout);
        }

		public override string NodeType()
		{
			return "GeneratedContent";
		}

		public override string NodeName()
		{
			return "Generated Content";
		}

		/// <summary>
		/// The model node is not a row of the tree, so its "Save state" is offered here.
		/// </summary>
		public HHTools.Utils.DelegateCommand SaveStateCommand
		{
			get { return m_ModelNode != null ? m_ModelNode.SaveStateCommand : null; }
		}

        /// <summary>
        /// Delegate.Remove matches on target and method, so the new delegate built here removes the
        /// handler added in the constructor.
        /// </summary>
        public override void OnDispose()
        {
			HHBaseObjectField ffield = m_Editor.NativeEditor["HmlFactory"];
			ffield.Notifiers = (Func<object, bool>)Delegate.Remove(ffield.Notifiers, (Func<object, bool>)UpdateLayout);
            base.OnDispose();
        }

        /// <summary>
        /// Rebuilds the children from scratch. The "/Resource" object of the associated path is
        /// used only if it is already loaded; otherwise creation is requested and the node stays
        /// empty for this pass. If the object is found, the HmlFactory link is rewritten only when
        /// it points elsewhere, and the model node's children are added directly as this node's
        /// rows.
        /// </summary>
        public override void FillProperties()
        {
            if (_Updating)
                return;
            _Updating = true;
            
            Childs.Clear();
            m_ModelNode = null;
            var path = EditorBackend.VirtualToPhysical(EditorBackend.PurifyPath(m_Editor.ResourcePath));
            var physicalFbxPath = MeshEditor.GetAssociatedResourcePath(path, "pkml");
            var virtualFbxPath = EditorBackend.PhysicalToVirtual(physicalFbxPath);
            if (!String.IsNullOrEmpty(virtualFbxPath))
            {
                AsyncBaseObjectResult r = new AsyncBaseObjectResult();
                var bo_name = virtualFbxPath + "/Resource";
				HHBaseObject fbx = null ;
				if ( HHBaseObjectManager.BaseObjects.ContainsKey(bo_name) )
				{
					fbx = HHBaseObjectManager.BaseObjects[bo_name];
				}
				else
				{
					HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(bo_name, r);
					fbx = null;
				}
				if (fbx != null && m_Editor.NativeEditor != null)
                {
                    HHBaseObjectLink lnk = m_Editor.NativeEditor["HmlFactory"].Value;
                    if (lnk.TargetPath != fbx.FullName)
                    {
                        // If this write triggers the field's notifiers, the re-entrant
                        // FillProperties call returns at the _Updating guard.
                        m_Editor.NativeEditor["HmlFactory"].Value = new HHBaseObjectLink(fbx.FullName);
                    }
                    m_ModelNode = new ModelNode(m_Editor, this, fbx);
                    m_ModelNode.FillProperties();
                    foreach (var node in m_ModelNode.Childs)
                        Childs.Add(node);
                }
            }
            // Bindings re-read SaveStateCommand because m_ModelNode may have been replaced or
            // cleared.
            OnPropertyChanged("SaveStateCommand");

            _Updating = false;
            m_ComEditor.IsDirty = true;
        }

        /// <summary>
        /// Notifier callback for "HmlFactory". It returns false and does nothing while this node or
        /// any ancestor is updating. Otherwise it wraps the rebuild in the updating flag, and
        /// clearing that flag may reselect the last selected child.
        /// </summary>
        public bool UpdateLayout(object o)
        {
            if (IsUpdating())
                return false;
            SetIsUpdating(true);
            FillProperties();
            SetIsUpdating(false);
            return true;
        }
    }
}
