/*
 * Dock window for the mesh editor's node tree. It owns the root nodes and a backdrop node filled
 * alongside them, records the selected node in OnLayerChanged, and pushes that node's title and
 * panels into the properties and docker windows. Copy, paste and delete are forwarded to the
 * selected node's commands, while undo and redo go to the resource's action manager. Mouse
 * handlers run a drag sequence: a left press arms it, a move past the threshold starts it with
 * capture, and the release passes an adjusted index to OnDropNode. Leaving, Escape or release
 * clears it.
 */
using HHDock;
using ICSharpCode.AvalonEdit.Document;

using HHTools;

using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Microsoft.Win32;

namespace HHTools.Editors
{
    public partial class MeshEditor_Treeview : DockWindow, System.ComponentModel.INotifyPropertyChanged
    {
        //
        // Functions
        //
        public MeshEditor_Treeview(MeshEditor editor)
        {
            // Commands and root nodes are created before InitializeComponent because their
            // properties raise no change notification, so the XAML bindings must find them already
            // set.
            CopyCommand = new Utils.DelegateCommand(OnGlobalCopy);
            PasteCommand = new Utils.DelegateCommand(OnGlobalPaste);
            DeleteCommand = new Utils.DelegateCommand(OnGlobalDelete);
            BuildCommand = new Utils.DelegateCommand(OnBuild);

            m_Editor = editor;
            m_NodeList = new List<AbstractNode>();
            // The backdrop has no parent and wraps the native editor. RefreshLayers fills it, but
            // it is never added to m_NodeList.
            m_NodeBackdrop = new MeshEditor_Backdrop(m_Editor, null, m_Editor.NativeEditor);
            m_ImportSettings = new MeshImportSettingsNode(m_Editor, null, m_Editor.EditableResource);
            m_GeneratedContent = new GeneratedContentNode(m_Editor, null, m_Editor.EditableResource);

            this.DataContext = this;
            InitializeComponent();

            // These are the same bindings as the properties window, going to the same action
            // manager, so Undo and Redo act on one history whichever window has focus.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, ExecuteUndo, CanExecuteUndo));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, ExecuteRedo, CanExecuteRedo));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        //
        // Properties
        //
        public MeshEditor m_Editor;
        public MeshImportSettingsNode m_ImportSettings;
        public GeneratedContentNode m_GeneratedContent;

        public List<AbstractNode> m_NodeList { get; set; }
        /// <summary>
        /// Only OnLayerChanged assigns this. The copy, paste and delete commands, the key handlers
        /// and the drag start all read it and do nothing when it is null.
        /// </summary>
        public AbstractNode m_CurrentNode { get; private set; }
        public MeshEditor_Backdrop m_NodeBackdrop { get; set; }

        public Utils.DelegateCommand CopyCommand { get; set; }
        public Utils.DelegateCommand PasteCommand { get; set; }
        public Utils.DelegateCommand DeleteCommand { get; set; }
        public Utils.DelegateCommand BuildCommand { get; set; }

        //
        // Commands
        //
        public void OnBuild()
        {
            string n = EditorBackend.VirtualToPhysical(m_Editor.ResourcePath);
            MeshEditor.BuildMesh(n);
        }

        /**
         * Build report stuff
         */
        public string BuildReportIcon { get { return "Yes"; } }
        public string BuildReportGlobalMessage { get { return ""; } }

        private void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Editor.EditableResource.File.ActionManager.Undo();
        }
        private void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = m_Editor.EditableResource.File.ActionManager.CanUndo;
        }
        private void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            m_Editor.EditableResource.File.ActionManager.Redo();
        }
        private void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = m_Editor.EditableResource.File.ActionManager.CanRedo;
        }

        private void OnGlobalCopy()
        {
            // Each global command forwards to the matching command on the selected node, passing
            // the node as the parameter.
            if (m_CurrentNode != null) m_CurrentNode.CopyCommand.Execute(m_CurrentNode);
        }
        private void OnGlobalPaste()
        {
            if (m_CurrentNode != null) m_CurrentNode.PasteCommand.Execute(m_CurrentNode);
        }
        private void OnGlobalDelete()
        {
            if (m_CurrentNode != null) m_CurrentNode.DeleteCommand.Execute(m_CurrentNode);
        }

        public void OnTreeViewPreviewKeyDown(object o, KeyEventArgs e)
        {
            // Disable the expanding
            if (e.Key == Key.Space && m_CurrentNode != null)
                e.Handled = true;

            // Up and Down move between leaves through Node_Utils rather than TreeView's own
            // navigation. The event is marked handled so the two do not both move. When there is
            // no leaf in that direction, the current selection stays as it is.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (m_CurrentNode != null)
                {
                    AbstractNode next = null;
                    if (e.Key == Key.Up) next = Node_Utils.GetLeaveAbove(m_CurrentNode);
                    else if (e.Key == Key.Down) next = Node_Utils.GetLeaveBelow(m_CurrentNode);

                    // Selecting the node raises the tree's selection change, whose handler
                    // unselects the old node, updates the current node and selects the new one.
                    if (next != null)
                    {
                        next.IsSelected = true;
                    }

                    e.Handled = true;
                }
            }
        }
        public void OnTreeViewKeyDown(object o, KeyEventArgs e)
        {
            // Delete runs the node's own DeleteCommand, the same path as the global DeleteCommand.
            // Escape cancels an active drag: capture is released and all drag state and adorners
            // are cleared without calling OnDropNode.
            if (e.Key == Key.Delete && m_CurrentNode != null) m_CurrentNode.DeleteCommand.Execute(m_CurrentNode);
            if (e.Key == Key.Escape && _IsDragging)
            {
                ReleaseMouseCapture();
                ClearDragDrop();
            }
        }

        // Refreshes the tools of the selected asset
        public void RefreshCurrentNode()
        {
            // Pushes the title and both panels again for the node that is already selected,
            // without the unselect and select calls that OnLayerChanged makes. It does nothing
            // when no node is selected. Because NodeName is set first here, RefreshTitle then
            // raises the visibility notifications explicitly.
            var editor_docker = m_Editor.ToolDocker;

            if (m_CurrentNode != null)
            {
                var properties_docker = m_Editor.ToolProperties;
                properties_docker.NodeName = m_CurrentNode.NodeName();
                properties_docker.NodeType = m_CurrentNode.NodeType();
                properties_docker.NodeIcon = m_CurrentNode.NodeIcon();
                properties_docker.RefreshTitle();

                properties_docker.AttachCustomPanel(m_CurrentNode.RefreshProperties());
                editor_docker.AttachCustomPanel(m_CurrentNode.RefreshEditor());
            }
        }

        // Called when a layer is selected - loads the controls in the layer properties
        // and calls the drawing function
        public void OnLayerChanged(object o, RoutedPropertyChangedEventArgs<object> e)
        {
            using (Scope s = new Scope())
            {
                // The old node is told it is unselected before the reference is replaced. The new
                // node's OnSelect runs only after its title and properties panel are in place.
                if (m_CurrentNode != null) m_CurrentNode.OnUnselect();
                m_CurrentNode = e.NewValue as AbstractNode;

                MeshEditor_Properties p = m_Editor.ToolProperties;
                if (m_CurrentNode != null)
                {
                    p.NodeType = m_CurrentNode.NodeType();
                    p.NodeIcon = m_CurrentNode.NodeIcon();
                    p.NodeName = m_CurrentNode.NodeName();
                    p.AttachCustomPanel(m_CurrentNode.RefreshProperties());
                    m_CurrentNode.OnSelect();
                }
                else
                {
                    // The chained assignment runs right to left, so NodeName is already empty when
                    // the NodeIcon and NodeType callbacks re-evaluate title visibility.
                    p.NodeType = p.NodeIcon = p.NodeName = "";
                    p.ClearEditor();
                }

                // The tool docker's panel is replaced last, either from the node's RefreshEditor
                // or cleared when nothing is selected.
                ParticleEditor_Docker d = m_Editor.ToolDocker;
                if (m_CurrentNode != null) d.AttachCustomPanel(m_CurrentNode.RefreshEditor());
                else d.ClearEditor();
            }
        }

        // Refreshes everything
        public void RefreshLayers()
        {
            // Cleared first so repeated refreshes keep exactly the two roots. Each root and the
            // backdrop then rebuild their own children.
            m_NodeList.Clear();
            m_NodeList.Add(m_ImportSettings);
            m_NodeList.Add(m_GeneratedContent);

            m_NodeBackdrop.FillProperties();
            m_ImportSettings.FillProperties();
            m_GeneratedContent.FillProperties();
        }

        #region TreeView Drag & Drop const
        bool _IsDragging = false;
        bool _CanDrag = false;
        Point _startPoint = new Point();
        /// <summary>
        /// A press becomes a drag only once the pointer moves more than this distance on either
        /// axis, measured in GetPosition units.
        /// </summary>
        int _MinimumDragDistance = 4;

        AbstractNode TargetParentNode = null;
        /// <summary>
        /// The value -1 means no drop position has been found.
        /// </summary>
        int TargetIndex = -1;
        AbstractNode DraggedNode = null;

        DragDropAdorner _ParentAdorner = null;
        DragDropAdorner _SiblingAdorner = null;

        AdornerLayer _saveAdornerSibling = null;
        AdornerLayer _saveAdornerParent = null;
        #endregion

        #region TreeView Mouse Callback
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Recorded against the same reference (null) that OnPreviewMouseMove uses, so the
            // distance check compares positions in one coordinate space.
            _startPoint = e.GetPosition(null);
            _CanDrag = true;
        }

        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // Relies on the clicked element's Tag holding its AbstractNode. Selecting it goes
            // through the tree's selection handler, so m_CurrentNode becomes the right-clicked
            // node.
            AbstractNode node = element.Tag as AbstractNode;
            node.IsSelected = true;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the window ends any drag in progress without dropping.
            ReleaseMouseCapture();
            ClearDragDrop();
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_IsDragging)
            {
                ReleaseMouseCapture();
                if (TargetParentNode != null)
                {
                    int index = 0;
                    // When the dragged node already sits in the target's children at or before
                    // TargetIndex, the index is reduced by one. Example: with children [A, B, C],
                    // dragging A to TargetIndex 2 gives insertTarget 1. Dragging C to TargetIndex
                    // 1 keeps 1, because C sits at position 2.
                    int insertTarget = TargetIndex;
                    foreach (var child in TargetParentNode.Childs)
                    {
                        if (child == DraggedNode && index <= TargetIndex) insertTarget = TargetIndex - 1;
                        ++index;
                    }

                    TargetParentNode.OnDropNode(DraggedNode, insertTarget);
                }
            }

            // Runs after every left-button release, dragging or not, so a plain click also disarms
            // _CanDrag.
            ClearDragDrop();
        }

        /// <summary>
        /// Resets every piece of drag state and removes any drop-indicator adorners. It also works
        /// when no drag is active, because DetachAdorners skips adorners that are absent.
        /// </summary>
        private void ClearDragDrop()
        {
            TargetParentNode = null;
            TargetIndex = -1;
            DraggedNode = null;
            _CanDrag = false;
            DetachAdorners();
            _IsDragging = false;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Before a drag starts, each move with the button held checks the threshold. Once
            // dragging, each move looks for a drop target and removes the adorners when none is
            // found. Example: press at (10, 10) and move to (13, 15); Y differs by 5, which is
            // more than 4, so StartDrag runs.
            if (e.LeftButton == MouseButtonState.Pressed && _CanDrag)
            {
                if (!_IsDragging)
                {
                    Point position = e.GetPosition(null);
                    if (Math.Abs(position.X - _startPoint.X) > _MinimumDragDistance || Math.Abs(position.Y - _startPoint.Y) > _MinimumDragDistance)
                        StartDrag(e);
                }
                else
                {
                    if (DraggedNode == null)
                    {
                        DetachAdorners();
                        return;
                    }

                    if (FindTargetNodeIFP(new AMousePositionGetter(e), 0))
                        return;

                    DetachAdorners();
                }
            }
            else
            {
                // A move with the button up, or after the press was disarmed, ends any drag
                // without dropping.
                if (_IsDragging) ClearDragDrop();
            }
        }

        private void OnItemDragOver(object sender, DragEventArgs e)
        {
        }

        private void OnItemDrop(object sender, DragEventArgs e)
        {
        }

        bool FindTargetNodeIFP(AMousePositionGetter e, int index)
        {
            return false;
        }

        private void StartDrag(MouseEventArgs e)
        {
            // With no selection or a node that is not draggable, _IsDragging stays false while
            // _CanDrag stays true, so every further move past the threshold calls this again.
            if (m_CurrentNode != null && m_CurrentNode.IsDraggable)
            {
                _IsDragging = true;
                DraggedNode = m_CurrentNode;
                // Capturing the mouse to the window keeps move and release events arriving here
                // while the pointer is over other elements.
                Mouse.Capture(this);
            }
        }

        private void DetachAdorners()
        {
            if (_ParentAdorner != null)
            {
                // Each adorner's layer is stored with it, because removal has to go through that
                // same layer.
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

        private void AttachAdorners(FrameworkElement parent, FrameworkElement sibling, bool isBottom)
        {
            // Detaching first keeps at most one sibling adorner and one parent adorner attached.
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
        #endregion

        private void OnShowBuildReport(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
