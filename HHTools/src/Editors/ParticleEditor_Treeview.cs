/*
 * Shows a particle effect's node tree as a flat list, keeps the property and editor panels in step
 * with the selection, and handles copy, paste, delete, duplicate, undo, redo and drag and drop.
 * Root nodes sit in m_LayerList. RebuildFlatFolder walks each expanded subtree depth first into a
 * list that is assigned to FlattenItems, and expand or collapse edits a copy of that list and
 * assigns it back. A selection change sets m_CurrentNode and fills ToolProperties and ToolDocker.
 * A drag starts when the mouse moves past a small distance, FindTargetNodeIFP then picks a parent
 * and index while drawing adorners, and OnMouseDrop commits the move before ClearDragDrop resets
 * the shared drag fields. OnGameLoaded must run after the constructor, or the tree stays empty.
 */
using HHDock;
using HHTools.Resources;
using HHTools.Utils;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace HHTools.Editors
{
    public partial class ParticleEditor_Treeview : DockWindow, System.ComponentModel.INotifyPropertyChanged
    {
        //###############################################################################
        //
        private List<AbstractNode> DraggedNodes = new List<AbstractNode>();

        //###############################################################################
        //
        public ParticleEditor m_Editor;

        /// <summary>
        /// Root nodes whose subtrees are flattened into rows, in this order. OnGameLoaded adds the
        /// node editor and the particle effect; RefreshLayers later keeps only the effect.
        /// </summary>
        public List<AbstractNode> m_LayerList { get; set; }

        /// <summary>
        /// Visible rows in depth-first order. Every change builds a new list and assigns it,
        /// because a dependency property only reports a change when it gets a different reference;
        /// editing the current list in place would not refresh the bound list box.
        /// </summary>
        public List<AbstractNode> FlattenItems
        {
            get { return (List<AbstractNode>)GetValue(FlattenItemsProperty); }
            set { SetValue(FlattenItemsProperty, value); }
        }
        /// <summary>
        /// Registered with no metadata, so it has no default list; the constructor assigns an empty
        /// one before any binding reads it.
        /// </summary>
        public static DependencyProperty FlattenItemsProperty =
            DependencyProperty.Register("FlattenItems", typeof(List<AbstractNode>), typeof(ParticleEditor_Treeview));
        public ParticleEffect m_ParticleEffect;
        /// <summary>
        /// Primary node. It is set to the first selected item on a selection change and by
        /// SelectNode. Duplicate, paste, the Delete key, the arrow keys and the drag start check
        /// act on this node alone.
        /// </summary>
        public AbstractNode m_CurrentNode { get; private set; }
        public NodeEditor m_NodeEditor { get; set; }
        public DelegateCommand DuplicateCommand { get; set; }
        public DelegateCommand CopyCommand { get; set; }
        public DelegateCommand PasteCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when at least one handler is attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Falls back to "Yes" while the editor or its build report tool is absent, so the binding
        /// always gets a string.
        /// </summary>
        public string BuildReportIcon
        {
            get { return (m_Editor != null && m_Editor.ToolBuildReport != null) ? m_Editor.ToolBuildReport.Icon : "Yes"; }
        }

        public string BuildReportGlobalMessage
        {
            get { return (m_Editor != null && m_Editor.ToolBuildReport != null) ? m_Editor.ToolBuildReport.BuildReportGlobalMessage : ""; }
        }

        /// <summary>
        /// The ComEditor is wired to this instance's expand, copy and delete handlers before
        /// anything else. DataContext is set before InitializeComponent, so XAML bindings resolve
        /// against this object as soon as they are created. Undo and Redo route to the action
        /// manager of the editable resource's file.
        /// </summary>
        public ParticleEditor_Treeview(ParticleEditor editor)
        {
            editor.m_ComEditor = new ComEditor(OnExpandedChanged, OnCopy, OnDelete);
            DuplicateCommand = new DelegateCommand(OnGlobalDuplicate);
            CopyCommand = new DelegateCommand(OnGlobalCopy);
            PasteCommand = new DelegateCommand(OnGlobalPaste);
            DeleteCommand = new DelegateCommand(OnGlobalDelete);

            m_Editor = editor;
            m_LayerList = new List<AbstractNode>();
            FlattenItems = new List<AbstractNode>();
            m_NodeEditor = new NodeEditor(m_Editor, null, m_Editor.NativeEditor);

            // Root node for the resource being edited; its children only exist after
            // FillProperties runs in OnGameLoaded.
            m_ParticleEffect = new ParticleEffect(m_Editor, null, m_Editor.EditableResource);

            //
            DataContext = this;

            //
            InitializeComponent();

            //
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, ExecuteUndo, CanExecuteUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, ExecuteRedo, CanExecuteRedo));
        }

        /// <summary>
        /// FillProperties runs before the roots are added, so RebuildFlattenItems can already see
        /// the effect's children.
        /// </summary>
        public void OnGameLoaded()
        {
            //
            m_ParticleEffect.FillProperties();

            //
            m_LayerList.Add(m_NodeEditor);
            m_LayerList.Add(m_ParticleEffect);

            //
            RebuildFlattenItems();
        }

        void OnDelete()
        {
            OnGlobalDelete();
        }

        void OnCopy()
        {
            OnGlobalCopy();
        }

        /// <summary>
        /// Clears the list box selection before the rows are rebuilt and then sets IsSelected again
        /// on the saved nodes, so a multi-selection survives the row list being replaced.
        /// </summary>
        public void OnExpandedChanged(AbstractNode node)
        {
            var saveSelectedNodes = CurrentSelectedItems();

            _Layers.UnselectAll();

            if (node.IsExpanded)
            {
                ExpandNodeItem(node);
            }
            else
            {
                CollapseNodeItem(node);
            }

            foreach (var item in saveSelectedNodes)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// A node that is not a visible row has no place to put its children under, so the call
        /// does nothing in that case.
        /// </summary>
        public void ExpandNodeItem(AbstractNode parent)
        {
            using (new Scope())
            {
                if (FlattenItems.IndexOf(parent) == -1)
                {
                    return;
                }

                List<AbstractNode> temp = new List<AbstractNode>(FlattenItems);
                RebuildFlatFolder(parent, ref temp);
                FlattenItems = temp;
            }
        }

        /// <summary>
        /// Descendants follow their parent as one run of rows with a greater Level, so removing
        /// rows at the same index until a row with an equal or lower Level appears drops the whole
        /// subtree. Example: with rows A(0), B(1), C(2), D(1), E(0), collapsing A removes B, C and
        /// D and stops at E.
        /// </summary>
        void CollapseNodeItem(AbstractNode parent, ref List<AbstractNode> allKeys)
        {
            using (new Scope())
            {
                int folderIndex = allKeys.IndexOf(parent);
                int index = folderIndex + 1;

                // RemoveAt moves the next row into the same index, so index never advances.
                while ((allKeys.Count > 0) && (index < allKeys.Count) && (allKeys[index].Level > parent.Level)) //recursive part
                {
                    allKeys.RemoveAt(index);
                }
            }
        }

        public void CollapseNodeItem(AbstractNode parent)
        {
            List<AbstractNode> temp = new List<AbstractNode>(FlattenItems);
            CollapseNodeItem(parent, ref temp);
            FlattenItems = temp;
        }

        /// <summary>
        /// Inserts parent (if missing) and its visible descendants into allKeys. First every direct
        /// child goes right after the parent at offset i, then each expanded child recurses and
        /// inserts its own children right after itself, pushing later siblings down. Example: P has
        /// children A and B, A is expanded with child A1; the first loop gives P, A, B, and the
        /// recursion on A gives P, A, A1, B. Finally each child's IsOdd is set from its row index,
        /// so A (1) and B (3) are odd.
        /// </summary>
        void RebuildFlatFolder(AbstractNode parent, ref List<AbstractNode> allKeys)
        {
            int folderIndex;

            folderIndex = allKeys.IndexOf(parent);

            if (folderIndex < 0)
            {
                allKeys.Add(parent); //only if it doesn't exist already
                int index = allKeys.IndexOf(parent);
                // Row parity is only set when the node is newly added; otherwise it is set by the
                // caller's last loop for its children.
                parent.IsOdd = (index % 2 == 1);
            }

            if (!parent.IsExpanded || parent.Childs == null)
            {
                return;
            }

            for (int i = 0; i < parent.Childs.Count; i++)
            {
                // The parent's index is looked up again on each pass; inserts go after it, so the
                // value is the same each time.
                folderIndex = allKeys.IndexOf(parent);
                AbstractNode item = parent.Childs[i];

                if (allKeys.IndexOf(item) < 0)
                {
                    allKeys.Insert(folderIndex + i + 1, item); //only if it doesn't exist already
                }
            }

            // Recursion comes after all siblings are placed, so a grandchild is inserted right
            // after its own parent and never between the parent and an earlier sibling.
            for (int i = 0; i < parent.Childs.Count; i++)
            {
                AbstractNode item = parent.Childs[i];

                if ((item.IsExpanded) && (item.Childs != null) && (item.Childs.Count > 0))
                {
                    RebuildFlatFolder(item, ref allKeys);
                }
            }

            // Runs after the recursions, so the row indices include every inserted descendant. A
            // later sibling's subtree only goes after that sibling, so indices already set for
            // earlier rows stay correct.
            for (int i = 0; i < parent.Childs.Count; i++)
            {
                int index = allKeys.IndexOf(parent.Childs[i]);
                parent.Childs[i].IsOdd = ((index % 2 == 1));
            }
        }

        /// <summary>
        /// Builds the rows from an empty list, one root at a time in m_LayerList order, and assigns
        /// the result only at the end.
        /// </summary>
        public void RebuildFlattenItems()
        {
            using (new Scope())
            {
                List<AbstractNode> newBuildCollection = new List<AbstractNode>();

                foreach (var item in m_LayerList)
                {
                    RebuildFlatFolder(item, ref newBuildCollection);
                }
                FlattenItems = newBuildCollection;
            }
        }


        void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Editor.EditableResource.File.ActionManager.Undo();
        }

        /// <summary>
        /// Marks the event handled, so this binding alone decides the command state; the state
        /// follows the action manager's CanUndo.
        /// </summary>
        void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = m_Editor.EditableResource.File.ActionManager.CanUndo;
        }

        void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Editor.EditableResource.File.ActionManager.Redo();
        }

        void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = m_Editor.EditableResource.File.ActionManager.CanRedo;
        }

        /// <summary>
        /// Acts only on m_CurrentNode, even when several rows are selected.
        /// </summary>
        void OnGlobalDuplicate()
        {
            if (m_CurrentNode != null)
            {
                m_CurrentNode.DuplicateCommand.Execute(m_CurrentNode);
            }
        }

        /// <summary>
        /// Collects the connected objects of every selected node into one list, turns them into a
        /// text template on the PKThread dispatcher, and puts the text on the clipboard. With
        /// nothing selected an empty list is still converted.
        /// </summary>
        void OnGlobalCopy()
        {
            var selectedItems = CurrentSelectedItems();
            List<HHBaseObject> total = new List<HHBaseObject>();
            foreach (var item in selectedItems)
            {
                total.AddRange(item.GetConnectedObjects());
            }

            var txt = DispatcherHelper.PKThread.Invoke(HHBaseObjectManager.Instance.ConvertObjectToHumanReadableTemplate, total) as string;
            Clipboard.SetText(txt);
        }

        void OnGlobalPaste()
        {
            if (m_CurrentNode != null)
            {
                m_CurrentNode.PasteCommand.Execute(m_CurrentNode);
            }
        }

        /// <summary>
        /// Every selected node's OnDelete runs inside one global transaction, so one undo step
        /// reverts the whole deletion. The selection is copied into a separate list first, so
        /// selection changes during deletion don't alter the loop.
        /// </summary>
        void OnGlobalDelete()
        {
            var selectedItems = CurrentSelectedItems();
            m_Editor.NativeEditor.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted Objects", null);
            foreach (var item in selectedItems)
            {
                item.OnDelete();
            }
            m_Editor.NativeEditor.File.ActionManager.InvokeEndLastTransaction();
        }

        /// <summary>
        /// Right expands and Left collapses the current node, unless it is being edited. SelectNode
        /// then marks it selected again.
        /// </summary>
        public void OnTreeViewPreviewKeyDown(object o, KeyEventArgs e)
        {
            if (m_CurrentNode != null && m_CurrentNode.IsInEditMode == false)
            {
                if (e.Key == Key.Right)
                {
                    m_CurrentNode.IsExpanded = true;
                    SelectNode(m_CurrentNode);
                }
                else if (e.Key == Key.Left)
                {
                    m_CurrentNode.IsExpanded = false;
                    SelectNode(m_CurrentNode);
                }
            }
        }

        /// <summary>
        /// Delete runs only the current node's DeleteCommand, unlike the global delete, which
        /// covers the whole selection. Escape cancels a drag in progress: mouse capture is released
        /// and the drag state is reset without dropping anything.
        /// </summary>
        public void OnTreeViewKeyDown(object o, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (m_CurrentNode != null)
                {
                    m_CurrentNode.DeleteCommand.Execute(m_CurrentNode);
                }
            }

            if (e.Key == Key.Escape)
            {
                if (_IsDragging)
                {
                    this.ReleaseMouseCapture();
                    ClearDragDrop();
                }
            }
        }

        /// <summary>
        /// Copies the list box selection in its own order; any item that is not an AbstractNode
        /// becomes null through the as cast.
        /// </summary>
        public List<AbstractNode> CurrentSelectedItems()
        {
            List<AbstractNode> selection = new List<AbstractNode>();
            foreach (var item in _Layers.SelectedItems)
            {
                selection.Add(item as AbstractNode);
            }

            return selection;
        }

        /// <summary>
        /// A non-empty selection unselects the previous current node, makes the first selected item
        /// current, and shows either a merged grid for several nodes or that node's own panels.
        /// Destroyed nodes, or nodes whose attached object is being destroyed, get empty panels. An
        /// empty selection clears both panels.
        /// </summary>
        void OnSelectedItemChanged(object sender, SelectionChangedEventArgs args)
        {
            FocusContent();
            if (_Layers.SelectedItems.Count > 0)
            {
                using (new Scope())
                {
                    //###############################################################################
                    // UNSELECT from previous
                    if (m_CurrentNode != null)
                    {
                        m_CurrentNode.OnUnselect();
                    }

                    //###############################################################################
                    // SELECT new one
                    var currentSelectedItems = CurrentSelectedItems();
                    // With several rows selected, the first one is the reference whose properties
                    // are matched against the others below.
                    m_CurrentNode = currentSelectedItems[0];

                    // For several nodes the docker is cleared, and the properties panel shows only
                    // the properties the first node shares with every other selected node.
                    if (currentSelectedItems.Count > 1)
                    {
                        var docker = m_Editor.ToolDocker;
                        var props = m_Editor.ToolProperties;

                        docker.ClearEditor();

                        if (m_CurrentNode != null && !m_CurrentNode.IsDestroyed && !m_CurrentNode.IsAttachedBODestroyingDestroyed())
                        {
                            props.NodeType = m_CurrentNode.NodeType();
                            props.NodeIcon = m_CurrentNode.NodeIcon();
                            props.NodeName = m_CurrentNode.NodeName();
                            props.SelectedItemsDesc = "Multiple Node properties : " + currentSelectedItems.Count + " selected nodes";

                            List<PropertyItem> refList = new List<PropertyItem>();
                            List<PropertyItem> multiProp = new List<PropertyItem>();

                            refList.AddRange(currentSelectedItems[0].GetProperties());

                            foreach (var prop in refList)
                            {
                                // Created on first use so the matching fields below can be added
                                // to it.
                                if (prop.CommonReferenceFields == null)
                                {
                                    prop.CommonReferenceFields = new List<HHBaseObjectField>();
                                }

                                // Counts how many of the other selected nodes have a matching
                                // field. Example: with three nodes selected, a property found in
                                // both others reaches 2, which equals 3 - 1, so it is kept; if it
                                // is missing from one, the count stays at 1 and it is dropped.
                                int isCommon = 0;
                                for (int i = 1; i < currentSelectedItems.Count; i++)
                                {
                                    var selectedPropsAndParameters = currentSelectedItems[i];
                                    var twoProps = selectedPropsAndParameters.GetProperties();
                                    foreach (var altprop in twoProps)
                                    {
                                        var tehLeft = altprop.ReferenceField as HHBaseObjectField;
                                        var tehRight = prop.ReferenceField as HHBaseObjectField;
                                        // A match needs both reference fields to be
                                        // HHBaseObjectField, with the same name and the same
                                        // runtime type of Value.
                                        if (tehLeft != null && tehRight != null && tehLeft.Name == tehRight.Name && tehLeft.Value.GetType() == tehRight.Value.GetType())
                                        {
                                            // Set once any other node's value differs and never
                                            // cleared here, so the grid can flag a mixed value.
                                            if (!prop.Conflicted && tehRight.ValueEquals(tehLeft) == false)
                                            {
                                                prop.Conflicted = true;
                                            }
                                            // Chaining the other node's setter and reset handler
                                            // means one edit in the grid writes to every matched
                                            // field.
                                            prop.Setter += tehLeft.SetNewValue;
                                            prop.ResetValue += tehLeft.OnResetValue;
                                            prop.CommonReferenceFields.Add(tehLeft);
                                            ++isCommon;
                                            // Only the first matching field of each node is
                                            // counted, so isCommon counts nodes, not fields, which
                                            // the test below depends on.
                                            break;
                                        }
                                    }
                                }
                                if (isCommon == (currentSelectedItems.Count - 1))
                                {
                                    multiProp.Add(prop);
                                }
                            }

                            // A new grid bound to the shared properties replaces the properties
                            // panel; OnSelect is then called only on the first node.
                            var edit = new PropertyGrid();
                            edit.SelectedObject = multiProp;
                            props.AttachCustomPanel(edit);

                            m_CurrentNode.OnSelect();
                        }
                        else
                        {
                            props.NodeType = props.NodeIcon = props.NodeName = "";
                            props.ClearEditor();
                        }
                    }
                    else
                    {
                        var docker = m_Editor.ToolDocker;
                        var props = m_Editor.ToolProperties;

                        if (m_CurrentNode != null && !m_CurrentNode.IsDestroyed && !m_CurrentNode.IsAttachedBODestroyingDestroyed())
                        {
                            // The title uses the base object's Name when there is one, otherwise
                            // the node's ToString.
                            string name = m_CurrentNode.ToString();
                            if (m_CurrentNode.BaseObject != null)
                            {
                                name = m_CurrentNode.BaseObject.Name;
                            }

                            props.SelectedItemsDesc = "Single Node properties : " + name;
                            props.NodeType = m_CurrentNode.NodeType();
                            props.NodeIcon = m_CurrentNode.NodeIcon();
                            props.NodeName = m_CurrentNode.NodeName();
                            props.AttachCustomPanel(m_CurrentNode.RefreshProperties());

                            m_CurrentNode.OnSelect();
                            docker.AttachCustomPanel(m_CurrentNode.RefreshEditor());
                        }
                        else
                        {
                            props.NodeType = props.NodeIcon = props.NodeName = "";
                            props.ClearEditor();
                            docker.ClearEditor();
                        }
                    }
                }
            }
            else
            {
                // m_CurrentNode is unselected but not cleared, so it keeps its value after the
                // selection empties.
                if (m_CurrentNode != null)
                {
                    m_CurrentNode.OnUnselect();
                }

                var docker = m_Editor.ToolDocker;
                var props = m_Editor.ToolProperties;

                props.NodeType = props.NodeIcon = props.NodeName = "";
                props.ClearEditor();
                docker.ClearEditor();
            }
        }

        /// <summary>
        /// Rebuilds the title and both panels for the current node without a selection change.
        /// There is no destroyed check here, unlike the selection handler.
        /// </summary>
        public void RefreshCurrentNode()
        {
            var docker = m_Editor.ToolDocker;
            if (m_CurrentNode != null)
            {
                var props = m_Editor.ToolProperties;
                props.NodeName = m_CurrentNode.NodeName();
                props.NodeType = m_CurrentNode.NodeType();
                props.NodeIcon = m_CurrentNode.NodeIcon();
                props.RefreshTitle();
                props.AttachCustomPanel(m_CurrentNode.RefreshProperties());
                docker.AttachCustomPanel(m_CurrentNode.RefreshEditor());
            }
        }

        /// <summary>
        /// Walks up ParentNode until it reaches a node that is not destroyed; it returns null when
        /// the chain runs out first.
        /// </summary>
        AbstractNode GetActiveNode(AbstractNode src)
        {
            if (src == null)
            {
                return null;
            }

            if (!src.IsDestroyed)
            {
                return src;
            }

            return GetActiveNode(src.ParentNode);
        }

        /// <summary>
        /// Under a lock on the list, the roots become only the particle effect, whose properties
        /// are filled again. FlattenItems is not rebuilt here, so the rows stay as they were until
        /// RebuildFlattenItems runs.
        /// </summary>
        public void RefreshLayers()
        {
            lock (m_LayerList)
            {
                m_LayerList.Clear();
                m_LayerList.Add(m_ParticleEffect);
                m_ParticleEffect.FillProperties();
            }
        }

        //###############################################################################
        /// <summary>
        /// DRAG & DROP ----------------------------------------
        /// </summary>
        //###############################################################################
        private int _MinimumDragDistance = 4;
        /// <summary>
        /// Y offset within the hovered row, in pixels. When the pointer is below it, a sibling drop
        /// goes after that row; otherwise before it.
        /// </summary>
        private int dragThreshold = 10;

        /// <summary>
        /// Taken relative to the root element, the same reference OnPreviewMouseMove uses, so the
        /// two points can be compared.
        /// </summary>
        Point _startPoint = new Point(0, 0);
        private bool _IsDragging = false;
        /// <summary>
        /// Set when Left Alt is held as the drag starts; the drop then copies and pastes instead of
        /// moving.
        /// </summary>
        private bool _IsDuplicating = false;
        /// <summary>
        /// Lets OnPreviewMouseMove start a drag. It is set by a left press and by ClearDragDrop,
        /// and cleared on button release.
        /// </summary>
        private bool _CanDrag = false;

        /// <summary>
        /// Drop destination worked out while hovering: new parent and child index. ClearDragDrop
        /// resets them to null and -1.
        /// </summary>
        AbstractNode TargetParentNode;
        int TargetIndex;
        DragDropAdorner _ParentAdorner;
        DragDropAdorner _SiblingAdorner;
        /// <summary>
        /// The layers are kept so each adorner is removed from the same layer it was added to.
        /// </summary>
        AdornerLayer _saveAdornerSibling;
        AdornerLayer _saveAdornerParent;

        void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
            _CanDrag = true;
        }

        /// <summary>
        /// Only the markers are removed; the drag itself stays active until release or Escape.
        /// </summary>
        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            DetachAdorners();
        }

        /// <summary>
        /// Walks from the target up through its ancestors, the target included. True means the
        /// dropped node would land inside its own subtree. Example: dragging A onto A/B/C checks C,
        /// then B, then A, and returns true, so the drop is skipped.
        /// </summary>
        bool TargetParentNodeContainsDraggedNodeAsParent(AbstractNode targetParentNode, AbstractNode draggedNode)
        {
            if (targetParentNode == null)
            {
                return false;
            }
            else if (targetParentNode == draggedNode)
            {
                return true;
            }

            return TargetParentNodeContainsDraggedNodeAsParent(targetParentNode.ParentNode, draggedNode);
        }

        /// <summary>
        /// Each dragged node in selection order is either copied and pasted or moved to the target
        /// parent at the offset index. A node that would end up inside itself is skipped.
        /// TargetIndex then moves past each placed node. Example: X and Y dropped at index 0 of a
        /// new parent end up at 0 and 1.
        /// </summary>
        void OnMouseDrop()
        {
            ReleaseMouseCapture();

            //###############################################################################
            // BEGIN end drag and drop part
            if (TargetParentNode != null)
            {
                if (DraggedNodes.Count > 0)
                {
                    // The offset adjusts for a move inside the same parent. If the dragged node
                    // sits before the target slot, taking it out first shifts the slot down
                    // by one. Example: with children A, B, C, dragging A to index 2 drops it at 1.
                    // Duplicates leave the source in place, so no shift applies.
                    foreach (var draggedNode in DraggedNodes)
                    {
                        int idx = 0;
                        int idxOffset = TargetIndex;

                        foreach (var item in TargetParentNode.Childs)
                        {
                            if (item == draggedNode && _IsDuplicating == false)
                            {
                                if (idx < TargetIndex)
                                {
                                    idxOffset = (TargetIndex - 1);
                                }
                            }
                            ++idx;
                        }

                        if (!TargetParentNodeContainsDraggedNodeAsParent(TargetParentNode, draggedNode))
                        {
                            if (_IsDuplicating)
                            {
                                draggedNode.CopyCommand.Execute(draggedNode);
                                TargetParentNode.OnPaste(idxOffset);
                            }
                            else if (_IsDuplicating == false)
                            {
                                TargetParentNode.OnDropNode(draggedNode, idxOffset);
                            }

                            // After a drop into a ParticleEventsList, that list becomes the
                            // selected node.
                            if (TargetParentNode.GetType() == typeof(ParticleEventsList))
                            {
                                SelectNode(TargetParentNode);
                            }

                            TargetIndex = idxOffset + 1;
                        }
                    }
                }
            }
            //###############################################################################
            // END end drag and drop part

            ClearDragDrop();
        }

        /// <summary>
        /// A drag in progress is committed before _CanDrag is set to false. ClearDragDrop inside
        /// OnMouseDrop sets it true first, so the final value is false until the next press.
        /// </summary>
        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //###############################################################################
            // BEGIN end drag and drop part
            if (_IsDragging)
            {
                OnMouseDrop();
            }
            //###############################################################################
            // END end drag and drop part

            _CanDrag = false;
        }

        /// <summary>
        /// Expands every ancestor so the node has a row, selects it, and then adds a one-shot
        /// handler that scrolls to the selection on the next SelectionChanged.
        /// </summary>
        public void ClearAndSelectNode(AbstractNode node)
        {
            _Layers.UnselectAll();
            ExpandParentRecursive(node);
            SelectNode(node);
            _Layers.SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Recurses to the root first, so ancestors are expanded from the top down, and the node
        /// itself is expanded last.
        /// </summary>
        void ExpandParentRecursive(AbstractNode node)
        {
            if (node.ParentNode != null)
            {
                ExpandParentRecursive(node.ParentNode);
            }

            node.IsExpanded = true;
        }

        /// <summary>
        /// Removes itself after one call, so scrolling happens once per ClearAndSelectNode.
        /// </summary>
        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_Layers.SelectedItems.Count > 0)
            {
                _Layers.ScrollIntoView(_Layers.SelectedItems[0]);
            }
            _Layers.SelectionChanged -= OnSelectionChanged;
        }

        /// <summary>
        /// Does not call OnUnselect on the previous current node; it only sets the new one, marks
        /// it selected and calls OnSelect.
        /// </summary>
        void SelectNode(AbstractNode node)
        {
            m_CurrentNode = node;
            if (m_CurrentNode != null)
            {
                m_CurrentNode.IsSelected = true;
                m_CurrentNode.OnSelect();
            }
        }

        /// <summary>
        /// _CanDrag becomes true so a new drag can start without another button press.
        /// </summary>
        void ClearDragDrop()
        {
            TargetParentNode = null;
            TargetIndex = -1;
            DraggedNodes.Clear();
            DetachAdorners();
            _CanDrag = true;
            _IsDragging = false;
            _IsDuplicating = false;
        }

        /// <summary>
        /// A drag starts on the first move with the button down where X or Y is more than
        /// _MinimumDragDistance from the press point. Example: press at (100,100), move to
        /// (103,105); Y differs by 5 &gt; 4, so the drag starts. _IsDragging is set even when
        /// StartDrag collects no nodes; Alt is only read at this moment.
        /// </summary>
        void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _CanDrag)
            {
                if (!_IsDragging)
                {
                    Point _currentPoint = e.GetPosition(null);
                    if (Math.Abs(_currentPoint.X - _startPoint.X) > _MinimumDragDistance ||
                        Math.Abs(_currentPoint.Y - _startPoint.Y) > _MinimumDragDistance)
                    {
                        StartDrag(e);
                        _IsDragging = true;
                        if (Keyboard.IsKeyDown(Key.LeftAlt))
                        {
                            _IsDuplicating = true;
                        }
                    }
                }
                else
                {
                    //try to find target
                    if (DraggedNodes.Count > 0)
                    {
                        // Starts at the topmost row under the pointer; a true result keeps the
                        // adorners that FindTargetNodeIFP attached.
                        if (FindTargetNodeIFP(new AMousePositionGetter(e), 0))
                        {
                            return;
                        }
                    }

                    DetachAdorners();
                }
            }
        }

        /// <summary>
        /// Only content browser items are accepted. Any other data is marked handled with no effect
        /// set. Over a samplers list the effect is Copy, elsewhere Move.
        /// </summary>
        void OnItemDragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                e.Handled = true;
                return;
            }

            if (FindTargetNodeIFP(new AMousePositionGetter(e), 0))
            {
                if (TargetParentNode is ParticleSamplersList && e.Data.GetDataPresent(typeof(ContentBrowserItem)))
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                    return;
                }

                e.Effects = DragDropEffects.Move;
                e.Handled = true;
                return;
            }

            DetachAdorners();
        }

        /// <summary>
        /// handled stays false, so OnMouseDrop always runs after the content browser handling; with
        /// no dragged nodes it only releases capture and resets the state. Nothing happens without
        /// a target found during hover.
        /// </summary>
        void OnItemDrop(object sender, DragEventArgs e)
        {
            bool handled = false;

            if (TargetParentNode != null)
            {
                if (e.Data.GetDataPresent(typeof(ContentBrowserItem)))
                {
                    var cbitem = (ContentBrowserItem)e.Data.GetData(typeof(ContentBrowserItem));
                    TargetParentNode.DropContentBrowserItem(cbitem, this);
                }
                else if (TargetParentNode is ParticleShapeDescriptor)
                {
                    var shapeDesc = TargetParentNode as ParticleShapeDescriptor;
                    var parentShapeSampler = shapeDesc.ParentNode as ParticleSamplerShape;
                    if (parentShapeSampler != null)
                    {
                        OnItemDrop_ShapeSampler(parentShapeSampler, e);
                    }
                }
                else if (TargetParentNode is ParticleSamplerShape)
                {
                    OnItemDrop_ShapeSampler(TargetParentNode as ParticleSamplerShape, e);
                }

                if (!handled)
                {
                    OnMouseDrop();
                }
                ClearDragDrop();
            }
        }

        /// <summary>
        /// For a mesh item, one transaction on the target's file creates the shape collection and
        /// adds one descriptor per submesh, so one undo removes all of them.
        /// </summary>
        void OnItemDrop_ShapeSampler(ParticleSamplerShape samplerShape, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                ContentBrowserItem item = (ContentBrowserItem)e.Data.GetData(typeof(ContentBrowserItem));
                var virtualPath = item.VirtualPath;

                if (item.ResourceTypeID == EResourceType.Mesh)
                {
                    var subNames = EditorBackend.GetMeshSubNames(virtualPath);
                    TargetParentNode.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drag&dropped a shape sampler", null);
                    {
                        samplerShape.CreateShapeCollection.Execute(samplerShape);
                        var coll = samplerShape.ShapeCollection;
                        AddMeshInShapeCollection(coll, virtualPath, subNames);
                    }
                    TargetParentNode.BaseObject.File.ActionManager.InvokeEndLastTransaction();
                }
            }
        }

        /// <summary>
        /// For each submesh name, a CShapeDescriptor is created and waited for, linked into
        /// SubShapes, and filled with the resource path, its submesh index and the name. Example:
        /// names Body and Wheel give two descriptors with SubMeshIndex 0 and 1.
        /// </summary>
        public static void AddMeshInShapeCollection(HHBaseObject shapeCollection, string resourcePath, System.Collections.Generic.List<string> submeshes)
        {
            HHBaseObjectArrayLink shapes = shapeCollection["SubShapes"].Value;
            for (uint subindex = 0; subindex < submeshes.Count; ++subindex)
            {
                var newShapeDesc = AsyncBaseObjectResult.WaitingNewBaseObject(shapeCollection.File, "CShapeDescriptor");
                shapes.Add(new HHBaseObjectLink(newShapeDesc.FullName));
                // Last() is the link just added, so the fields below go to the new descriptor.
                var shapeObject = shapes.Last().BaseObject;
                shapeObject["ShapeType"].Value = 7;
                shapeObject["MeshResource"].Value = resourcePath;
                shapeObject["SubMeshIndex"].Value = subindex;
                shapeObject["CustomName"].Value = submeshes[(int)subindex];
            }

            // The extended array is assigned back to the field.
            shapeCollection["SubShapes"].Value = shapes;
        }

        /// <summary>
        /// Fills the last entry of Meshes and does nothing when the list is empty. Texture paths
        /// come from a cache file next to the resource. Example: Meshes/rock.fbx is looked up as
        /// Cache/Meshes/rock.pkml. Only Diffuse and Normal are read, Specular stays empty, and any
        /// failure while reading leaves the paths empty.
        /// </summary>
        public void AddMeshInMeshRenderer(HHBaseObject rendererMesh, string resourcePath)
        {
            HHBaseObjectArrayLink meshNode = rendererMesh["Meshes"].Value;
            if (meshNode.Count != 0)
            {
                string path = "Cache/" + System.IO.Path.ChangeExtension(resourcePath, "pkml");
                string diffuse = "";
                string normal = "";
                string specular = "";
                try
                {
                    path = EditorBackend.VirtualToPhysical.Invoke(path);
                    if (System.IO.File.Exists(path))
                    {
                        string content = System.IO.File.ReadAllText(path);
                        // Each match pairs a quoted FieldName with the quoted ValTexturePath that
                        // follows it on the same text.
                        var matches = System.Text.RegularExpressions.Regex.Matches(content, "FieldName\\s*=\\s*\\x22(?<field>.*)\\x22;\\s*ValTexturePath\\s*=\\s*\\x22(?<path>.*)\\x22;", System.Text.RegularExpressions.RegexOptions.Multiline);
                        for (int i = 0; i < matches.Count; i++)
                        {
                            var field = matches[i].Groups["field"].Value;
                            var nodepath = matches[i].Groups["path"].Value;
                            // Forward slashes become backslashes, and then doubled backslashes are
                            // collapsed twice. Example: a////b becomes four backslashes, then two,
                            // then one, giving a\b.
                            nodepath = nodepath.Replace('/', '\\').Replace("\\\\", "\\").Replace("\\\\", "\\");

                            if (field == "Diffuse")
                            {
                                diffuse = nodepath;
                            }
                            else if (field == "Normal")
                            {
                                normal = nodepath;
                            }
                        }
                    }
                }
                catch
                {

                }

                HHBaseObjectVector<string> customMaterialFieldSelectors = new HHBaseObjectVector<string>();
                customMaterialFieldSelectors.Add("DiffuseColor = Color");

                meshNode.Last().BaseObject["Diffuse"].Value = diffuse;
                meshNode.Last().BaseObject["Normal"].Value = normal;
                meshNode.Last().BaseObject["Specular"].Value = specular;
                meshNode.Last().BaseObject["Mesh"].Value = resourcePath;
                meshNode.Last().BaseObject["SubMeshId"].Value = -1;
                meshNode.Last().BaseObject["MaterialParametersFields"].Value = customMaterialFieldSelectors;
            }
        }

        /// <summary>
        /// Sets SoundPath on the last entry of Sounds; an empty list is left as it is.
        /// </summary>
        public void AddSoundInSoundRenderer(HHBaseObject rendererSound, string soundPath)
        {
            HHBaseObjectArrayLink soundNode = rendererSound["Sounds"].Value;
            if (soundNode.Count != 0)
            {
                soundNode.Last().BaseObject["SoundPath"].Value = soundPath;
            }
        }

        /// <summary>
        /// Hit-tests the index-th row under the pointer and, when that row gives no valid target,
        /// retries with the next hit, returning false once there are none. Rows of the effect root
        /// are never targets. An external content drag appends to the hovered node if it accepts
        /// the item. A node drag first tries the hovered node as parent (dropBeneath) and then as
        /// sibling. Example: hovering the third child (index 2) at Y 14 gives index 3, after it; at
        /// Y 6 the node is tried as parent first.
        /// </summary>
        bool FindTargetNodeIFP(AMousePositionGetter e, int index)
        {
            var item = Utils.TreeviewHelper.TryFindFromPoint<ListBoxExItem>(_Layers, e.GetPosition(_Layers), index);
            if (item == null)
            {
                TargetParentNode = null;
                return false;
            }

            if (item.Tag is ParticleEffect)
            {
                TargetParentNode = null;
                return (false);
            }

            bool dropBeneath = false;
            var m1 = e.GetPosition(item);


            // Spawner nodes, direct children of the effect and backdrop nodes always take drops as
            // children; other rows do so only when the pointer is 4 to 12 pixels into the row.
            if ((item.Tag as AbstractNode).Name == "Spawner" || (item.Tag as AbstractNode).ParentNode is ParticleEffect ||
                ((item.Tag as AbstractNode) as BackdropNode) != null)
            {
                dropBeneath = true;
            }
            else if (m1.Y < 12 && m1.Y > 4)
            {
                dropBeneath = true;
            }

            // Compatibility is checked against the first dragged node only.
            var curNoded = DraggedNodes.Count > 0 ? DraggedNodes[0] : null;
            if (DraggedNodes.Count <= 0)
            {
                // DragEventArgs is only read when no nodes are being dragged; the mouse-move path
                // only calls this method during a node drag, so this branch comes from
                // OnItemDragOver.
                if (e.DragEventArgs.Data.GetDataPresent(typeof(ContentBrowserItem)))
                {
                    ContentBrowserItem item2 = (ContentBrowserItem)e.DragEventArgs.Data.GetData(typeof(ContentBrowserItem));
                    TargetParentNode = item.Tag as AbstractNode;
                    bool b = TargetParentNode.IsContentBrowserNodeCompatible(item2);
                    if (b)
                    {
                        TargetIndex = TargetParentNode.Childs.Count;
                        AttachAdorners(item, null, true);
                        return true;
                    }
                    else
                    {
                        TargetParentNode = null;
                        return false;
                    }
                }
            }
            else
            {
                if (curNoded != (item.Tag as AbstractNode) && curNoded.IsTargetNodeCompatibleParent(item.Tag as AbstractNode))
                {
                    if (dropBeneath)
                    {
                        TargetParentNode = item.Tag as AbstractNode;
                        TargetIndex = TargetParentNode.Childs.Count;
                        // The row of the new parent gets the bottom marker, and the hovered row
                        // gets the parent marker.
                        var targetContainer = _Layers.ItemContainerGenerator.ContainerFromIndex(FlattenItems.IndexOf(TargetParentNode)) as ListBoxExItem;

                        AttachAdorners(item, targetContainer, true);
                        return true;
                    }
                }

                if (curNoded != (item.Tag as AbstractNode) && curNoded.IsTargetNodeCompatibleSibling(item.Tag as AbstractNode))
                {
                    TargetParentNode = (item.Tag as AbstractNode).ParentNode;
                    // The new index is the hovered node's position among its siblings, and the
                    // marker is placed above or below that row.
                    var parentContainer = Utils.TreeviewHelper.TryFindParent<ListBoxExItem>(item, 0);
                    TargetIndex = 0;
                    foreach (var child in TargetParentNode.Childs)
                    {
                        if (child == (item.Tag as AbstractNode))
                        {
                            break;
                        }
                        ++TargetIndex;
                    }

                    if (m1.Y > dragThreshold)
                    {
                        TargetIndex++;
                        AttachAdorners(parentContainer, item, true);
                    }
                    else
                    {
                        AttachAdorners(parentContainer, item, false);
                    }

                    return (true);
                }
            }

            return (FindTargetNodeIFP(e, index + 1));
        }

        /// <summary>
        /// Only m_CurrentNode is checked for IsDraggable, but every selected node is added to the
        /// drag.
        /// </summary>
        private void StartDrag(MouseEventArgs e)
        {
            if (m_CurrentNode != null && m_CurrentNode.IsDraggable)
            {
                _IsDragging = true;

                DraggedNodes.Clear();
                var selectedItems = CurrentSelectedItems();
                foreach (var item in selectedItems)
                {
                    DraggedNodes.Add(item);
                }
                Console.WriteLine(" => StartDrag OK !");
            }
            else
            {
                Console.WriteLine(" => StartDrag FAILED !");
            }
        }

        /// <summary>
        /// Removes each adorner from the layer it was added to and forgets both, so calling this
        /// twice is harmless.
        /// </summary>
        private void DetachAdorners()
        {
            if (_ParentAdorner != null)
            {
                _saveAdornerParent.Remove(_ParentAdorner);
                _saveAdornerParent = null;
                _ParentAdorner = null;
            }

            if (_SiblingAdorner != null)
            {
                _saveAdornerSibling.Remove(_SiblingAdorner);
                _saveAdornerSibling = null;
                _SiblingAdorner = null;
            }
        }

        /// <summary>
        /// Old markers are removed first, so at most one parent marker and one sibling marker
        /// exist. isBottom only applies to the sibling marker.
        /// </summary>
        private void AttachAdorners(FrameworkElement parent, FrameworkElement sibling, bool isBottom)
        {
            DetachAdorners();

            if (sibling != null)
            {
                _SiblingAdorner = new DragDropAdorner(sibling, isBottom);
                _saveAdornerSibling = AdornerLayer.GetAdornerLayer(sibling);
                _saveAdornerSibling.Add(_SiblingAdorner);
            }

            if (parent != null)
            {
                _ParentAdorner = new DragDropAdorner(parent);
                _saveAdornerParent = AdornerLayer.GetAdornerLayer(parent);
                _saveAdornerParent.Add(_ParentAdorner);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the build report tool and brings it to the front.
        /// </summary>
        void OnShowBuildReport(object sender, MouseButtonEventArgs e)
        {
            m_Editor.ToolBuildReport.Visible = true;
            m_Editor.ToolBuildReport.IsSelected = true;
        }
    }
}
