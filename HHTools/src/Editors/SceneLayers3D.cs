/*
 * Mirrors a scene object's child link list as a tree of editor nodes and keeps the two in step.
 * Each node subscribes to its object's visibility, layer name and child list fields, and a change
 * to the child list calls UpdateLayout, which rebuilds the children through FillProperties by
 * creating each one by reflection from its handler name. A ChildNotifier callback is handed down
 * from the parent list or layer to the descendants and hooked on each child list. Drag-and-drop,
 * detach, paste, delete, new-backdrop and camera snap commands edit the child list, the file or
 * the editor camera. Before old children are discarded, FillProperties calls UnhookNotifiers on
 * them so their subscriptions do not outlive them.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

using HHTools.Utils;

#endregion

namespace HHTools.Editors
{
    public class SceneLayers3D
       : BackdropNode
    {
        /// <summary>
        /// The parent given to the constructor; used to inherit ChildNotifier and to pass
        /// visibility changes upward.
        /// </summary>
        protected BackdropNode Parent;
        /// <summary>
        /// Name of the field on BaseObject holding links to child objects; every read, write and
        /// subscription on the child list goes through it.
        /// </summary>
        private string ChildListFieldName = "Childs";
        private Func<object, bool> m_ChildNotifier;

        public DelegateCommand<HHBaseObjectHandler> NewBackdropCommand { get; set; }
        public DelegateCommand SnapViewToObjectCommand { get; set; }
        public DelegateCommand SnapObjectToViewCommand { get; set; }

        /// <summary>
        /// Set-once: a later assignment is ignored while a callback is held. The first assignment
        /// hooks it on this object's child list and pushes it to each SceneLayers3D child already
        /// built, each of which applies the same rule, so a subtree ends up sharing one callback.
        /// </summary>
        public Func<object, bool> ChildNotifier
        {
            get { return m_ChildNotifier; }
            set
            {
                if (m_ChildNotifier == null)
                {
                    m_ChildNotifier = value;
                    BaseObject[ChildListFieldName].Notifiers += ChildNotifier;
                    foreach (AbstractNode abs_node in Childs)
                    {
                        SceneLayers3D sl3d = abs_node as SceneLayers3D;
                        if (sl3d != null)
                        {
                            sl3d.ChildNotifier = value;
                        }
                    }
                }
            }
        }

        public SceneLayers3D(HHBaseObject o, ComEditor cEd, BackdropNode parent)
            : base (parent, cEd)
        {
            Parent = parent;
            BaseObject = o;
            NewBackdropCommand = new DelegateCommand<HHBaseObjectHandler>(OnNewBackdrop);
            SnapViewToObjectCommand = new DelegateCommand(OnSnapViewToObjectCommand);
            SnapObjectToViewCommand = new DelegateCommand(OnSnapObjectToViewCommand);

            BaseObject["IsVisible"].Notifiers += OnVisibilityChanged;
            BaseObject["LayerName"].Notifiers += OnLayerNameChanged;
            BaseObject[ChildListFieldName].Notifiers += UpdateLayout;

            // A list parent's callback takes priority when it has one; otherwise a layer parent's
            // callback, which may itself be null, is taken.
            SceneLayers3DList parent_list = Parent as SceneLayers3DList;
            if (parent_list != null && parent_list.ChildNotifier != null)
            {
                ChildNotifier = parent_list.ChildNotifier;
            }
            else
            {
                SceneLayers3D parent_layer = Parent as SceneLayers3D;
                if (parent_layer != null)
                {
                    ChildNotifier = parent_layer.ChildNotifier;
                }
            }

            // The setter above may already have hooked this notifier, so it is removed first and
            // the layer stays subscribed to its child list once.
            if (ChildNotifier != null)
            {
                BaseObject[ChildListFieldName].Notifiers -= ChildNotifier;
                BaseObject[ChildListFieldName].Notifiers += ChildNotifier;
            }

            HookExpandedStateOnBaseObjectMinificationMode = true;

            // The minification hook is only made on a live object, matching the IsDestroyed check
            // in UnhookNotifiers.
            if( o != null && !o.IsDestroyed )
                o.MinificationNotifier += _OnMinificationChanged;
        }

        /// <summary>
        /// Any mode other than Normal reports the node as collapsed.
        /// </summary>
        private void _OnMinificationChanged( HHBaseObject.EMinificationMode mode )
        {
            OnPropertyChanged( "IsExpanded" );
            OnExpandedChanged( mode == HHBaseObject.EMinificationMode.Normal );
        }

        /// <summary>
        /// Angles above 90 are reduced modulo 360 and then shifted down by a full turn, so 270
        /// becomes -90 and 450 becomes -270; values at or below 90, negatives included, pass
        /// through unchanged.
        /// </summary>
        private float WrapAngle(float inAngle)
        {
            if (inAngle > 90)
            {
                inAngle = inAngle % 360 - 360;
            }

            return inAngle;
        }

        /// <summary>
        /// Copies this object's position to the editor camera as a string, and its Euler
        /// orientation with each of the three angles passed through WrapAngle.
        /// </summary>
        private void OnSnapViewToObjectCommand()
        {
            // m_Editor is bound dynamically, so its m_NativeEditor member is resolved at run time
            // and a missing member throws here.
            dynamic nativeEditor = m_Editor;
            HHBaseObject editor_camera = nativeEditor.m_NativeEditor;

            editor_camera["UncachedPosition"].StringValue = BaseObject["Position"].StringValue;
            HHBaseObjectVector<float> orientation_vec = BaseObject["EulerOrientation"].Value;
            for (int i = 0; i < 3; ++i)
            {
                orientation_vec[i] = WrapAngle(orientation_vec[i]);
            }
            editor_camera["UncachedEulerOrientation"].Value = orientation_vec;
        }

        /// <summary>
        /// The reverse copy works on string values and applies no angle wrapping.
        /// </summary>
        private void OnSnapObjectToViewCommand()
        {
            dynamic nativeEditor = m_Editor;
            HHBaseObject editor_camera = nativeEditor.m_NativeEditor;

            BaseObject["Position"].StringValue = editor_camera["UncachedPosition"].StringValue;
            BaseObject["EulerOrientation"].StringValue = editor_camera["UncachedEulerOrientation"].StringValue;
        }

        /// <summary>
        /// Rebuilds the child nodes from the child link list; old layer children are unhooked first
        /// so their notifiers stop calling into discarded nodes.
        /// </summary>
        public override void FillProperties()
        {
            foreach (AbstractNode abs_node in Childs)
            {
                SceneLayers3D sl3d = abs_node as SceneLayers3D;
                if (sl3d != null)
                    sl3d.UnhookNotifiers();
            }
            Childs.Clear();
            HHBaseObjectArrayLink ary = BaseObject[ChildListFieldName].Value as HHBaseObjectArrayLink;

            // An exception ends the loop but keeps the children already added; the editor is
            // marked dirty either way.
            try
            {
                foreach (HHBaseObjectLink link in ary)
                {
                    BackdropNode bnode = CreateBackdropNode(link.BaseObject);
                    if (bnode == null)
                        continue;

                    // The child gets this node's editor before its own FillProperties runs, which
                    // recurses through the grandchildren.
                    bnode.m_Editor = m_Editor;
                    Childs.Add(bnode);
                    bnode.FillProperties();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception occured : " + e.Message);
            }
            m_ComEditor.IsDirty = true;
        }

        /// <summary>
        /// Unhooks depth first, children before this node; the minification hook is only removed
        /// from a live object.
        /// </summary>
        internal void UnhookNotifiers()
        {
            foreach (AbstractNode abs_node in Childs)
            {
                SceneLayers3D sl3d = abs_node as SceneLayers3D;
                if (sl3d != null)
                    sl3d.UnhookNotifiers();
            }
            BaseObject["IsVisible"].Notifiers -= OnVisibilityChanged;
            BaseObject["LayerName"].Notifiers -= OnLayerNameChanged;
            BaseObject[ChildListFieldName].Notifiers -= UpdateLayout;
            if (ChildNotifier != null)
                BaseObject[ChildListFieldName].Notifiers -= ChildNotifier;
            if (!BaseObject.IsDestroyed)
                BaseObject.MinificationNotifier -= _OnMinificationChanged;
        }

        /// <summary>
        /// A handler name must hold exactly one underscore; the part after it plus "Node" names the
        /// class in this namespace (or HHTools.Data), so "X_Grid" gives GridNode. Any other shape, or a name with no
        /// matching class, yields null and the child is skipped.
        /// </summary>
        private BackdropNode CreateBackdropNode(HHBaseObject obj)
        {
            if (obj == null) return null;
            string[] splittedName = obj.HandlerName.Split('_');
            if (splittedName.Length == 2)
            {
                string typeName = splittedName[1] + "Node";
                Type type = System.Type.GetType("HHTools.Editors." + typeName) ?? System.Type.GetType("HHTools.Data." + typeName);
                if (type != null)
                {
                    // The class needs a constructor taking the object, the editor and a parent of
                    // this node's type; otherwise Activator throws and the catch in FillProperties
                    // stops adding further children. A type that is not a BackdropNode gives null.
                    object res = Activator.CreateInstance(type, new object[] { obj, m_ComEditor, this });
                    return res as BackdropNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Reentrancy guard: while IsUpdating is set, as during OnDropNode, the call returns false
        /// without rebuilding; otherwise it rebuilds once and returns true.
        /// </summary>
        public bool UpdateLayout(object o)
        {
            if (!IsUpdating())
            {
                SetIsUpdating(true);
                FillProperties();
                SetIsUpdating(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// CreateBackdropAction creates the backdrop as a child of this object, using the handler's
        /// published name and the child list field.
        /// </summary>
        public void OnNewBackdrop(HHBaseObjectHandler handler)
        {
            CreateBackdropAction.Execute(handler.PublishedName, BaseObject, ChildListFieldName);
        }

        /// <summary>
        /// Passes the native pointers of this object and of the parent's object, or IntPtr.Zero
        /// when the parent has none, to the native editor, then marks this node as the parent's
        /// selected child.
        /// </summary>
        public override void OnSelect()
        {
            dynamic nativeEditor = m_Editor;
            if (BaseObject != null && nativeEditor.m_NativeEditor != null)
            {
                IntPtr ptrToSelect = IntPtr.Zero;
                if (ParentNode != null && ParentNode.BaseObject != null)
                    ptrToSelect = ParentNode.BaseObject.RawNativePointer;
                nativeEditor.m_NativeEditor.SelectNode(BaseObject.RawNativePointer, ptrToSelect);

                if (ParentNode != null)
                    ParentNode.SetChildSelected(this);
            }
        }

        /// <summary>
        /// Visibility is reported on this row and on the parent, so a parent that summarises its
        /// children's visibility can refresh.
        /// </summary>
        private bool OnVisibilityChanged(object v)
        {
            OnPropertyChanged("IsVisible");
            Parent.OnPropertyChanged("IsVisible");
            return true;
        }

        /// <summary>
        /// Returns null when no ResourceType is set, as in this base class. The selector is built
        /// once and refreshed on each call, so the same control is returned each time.
        /// </summary>
        public override UserControl RefreshEditor()
        {
            if (ResourceType == null)
            {
                return null;
            }

            if( m_EntrySelector == null )
                m_EntrySelector = new EntityEditor_EntrySelector(BaseObject, ResourceType, TargetFieldName);
                
            m_EntrySelector.OnRefreshEntrySelector();
            return m_EntrySelector;
        }

        /// <summary>
        /// Deleting the object together with its connected objects is wrapped in one registered
        /// global transaction.
        /// </summary>
        public override void OnDelete()
        {
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Backdrop_Delete", "Delete backdrop", null);
            BaseObject.File.DeleteInternalConnectedObjects(BaseObject);
            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        /// <summary>
        /// During a drag, only layer nodes may be siblings, and only layer lists or layers may be
        /// parents.
        /// </summary>
        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            return nd is SceneLayers3D;
        }

        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            return nd is SceneLayers3DList || nd is SceneLayers3D;
        }

        /// <summary>
        /// The updating flag is held for the whole drop so UpdateLayout does not rebuild mid-edit,
        /// and it is cleared on both return paths; a node that is not a BackdropNode is refused
        /// with false.
        /// </summary>
        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {
            BackdropNode bnode = draggedNode as BackdropNode;

            SetIsUpdating(true);
            using (new Scope())
            {
                if (bnode != null)
                {
                    HHBaseObject draggedObject = bnode.BaseObject;
                    draggedObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Backdrop_SceneLayers3D", "Drop a SceneLayers3D NODE into the backdrop node", null);
                    // Detaching from the old parent first, then removing any remaining link here,
                    // leaves a single link to the object even when it is dropped into its own
                    // parent.
                    draggedNode.ParentNode.DetachNode(draggedNode);

                    HHBaseObjectArrayLink ary = BaseObject[ChildListFieldName].Value as HHBaseObjectArrayLink;
                    ary.RemoveAll(l => l.BaseObject == draggedObject);

                    // An index past the end appends: with three links, index 5 appends, index 3
                    // inserts at the end, and index 1 inserts before the second link.
                    if (index > ary.Count)
                        ary.Add(new HHBaseObjectLink(draggedObject.FullName));
                    else
                        ary.Insert(index, new HHBaseObjectLink(draggedObject.FullName));

                    BaseObject[ChildListFieldName].Value = new HHBaseObjectArrayLink(ary);

                    draggedObject.File.ActionManager.InvokeEndLastTransaction();
                    SetIsUpdating(false);
                    return true;
                }
            }
            SetIsUpdating(false);
            return false;
        }

        /// <summary>
        /// Removes every link to the detached node's object and writes the list back; it returns
        /// true even when no link matched.
        /// </summary>
        public override bool DetachNode(AbstractNode nodeToDetach)
        {
            HHBaseObject draggedObject = nodeToDetach.BaseObject;
            HHBaseObjectArrayLink ary = BaseObject[ChildListFieldName].Value as HHBaseObjectArrayLink;
            ary.RemoveAll(l => l.BaseObject == draggedObject);
            BaseObject[ChildListFieldName].Value = new HHBaseObjectArrayLink(ary);

            return true;
        }

        /// <summary>
        /// Pastes into this node's child list at the given index, using the given handler name.
        /// </summary>
        public override void OnPaste(int index)
        {
            BackdropNode.PasteObject(this, "CNEdEditorBackdrop_Layer3D", ChildListFieldName, index);
        }
    }
}
