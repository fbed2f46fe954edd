/*
 * Hosts the backdrop tree and its property grid for an entity editor. The constructor makes sure
 * the native editor links a backdrop list object, creating one with a single 3D model layer when
 * it is missing, then builds three root nodes over it. Mouse handlers drag nodes to new positions
 * in the tree, and content browser drags insert mesh models into the 3D scene layers list. The
 * drag fields are filled by FindTargetNodeIFP, read by the drop handlers and reset by
 * ClearDragDrop. A selection change loads the node's properties into the grid, attaches its custom
 * panel to the tool docker and records the selection on the native editor, and key handlers
 * expand, move through or delete nodes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HHTools.Utils;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using HHTools.Resources;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Linq;
using HHTools;
using System.Windows.Threading;

namespace HHTools.Editors
{
    /// <summary>
    /// Logique d'interaction pour BackdropEnvironmentTools.xaml
    /// </summary>
    public partial class BackdropEnvironmentTools : Grid
    {
        /// <summary>
        /// Managed editor that supplies the ToolDocker and, read dynamically in the constructor,
        /// the m_ComEditor shared by the backdrop lists.
        /// </summary>
        public EntityEditor EntityEditor;
        /// <summary>
        /// Members such as "Backdrops", "SelectedBackdrop" and File are resolved at run time, so a
        /// misspelled property name fails only when that line runs.
        /// </summary>
        public dynamic NativeEditor;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with this control as sender. Nothing happens when no handler is
        /// attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        // NODE 

        public BackdropNode m_CurrentNode { get; set; }

        /// <summary>
        /// Press position relative to the root element, compared with later moves to decide when a
        /// drag starts.
        /// </summary>
        private System.Windows.Point m_StartPoint;
        private bool m_IsDragging;
        /// <summary>
        /// Set by a left press and required before a drag can start. ClearDragDrop resets it, so a
        /// drag cannot resume without a new press.
        /// </summary>
        private bool m_CanDrag;
        /// <summary>
        /// Parent and insertion index chosen by FindTargetNodeIFP on each move. ClearDragDrop sets
        /// them to null and -1 when there is no target.
        /// </summary>
        private BackdropNode m_TargetParentNode;
        private int m_TargetIndex;
        private BackdropNode m_DraggedNode;
        /// <summary>
        /// Each adorner is kept with the layer it was added to, so DetachAdorners removes it from
        /// that same layer.
        /// </summary>
        private DragDropAdorner m_ParentAdorner;
        private DragDropAdorner m_SiblingAdorner;
        private AdornerLayer m_SaveAdornerSibling;
        private AdornerLayer m_SaveAdornerParent;

        // Minimum vertical distance in pixels to start dragging
        private int m_MinimumDragDistance = 4;
        // Relative position of the mouse in the treeviewitem to insert the node before after or in the item
        private int m_DragThreshold = 10;

        /// <summary>
        /// Root nodes in this order: a 2D layers list built with true, the 3D scene layers list,
        /// and a 2D layers list built with false.
        /// </summary>
        public List<BackdropNode> m_BackdropList { get; set; }

        public BackdropEnvironmentTools(EntityEditor managedEd, HHBaseObject nativeEd)
        {
            EntityEditor = managedEd;
            NativeEditor = nativeEd;

            InitializeComponent();

            m_BackdropList = new List<BackdropNode>();
            // When no backdrop list is linked, a new list object is created in the editor's file.
            // One 3D model layer goes in its SceneLayers3D, and the link is then stored on the
            // native editor.
            if ((NativeEditor["Backdrops"].Value as HHBaseObjectLink).BaseObject == null)
            {
                HHBaseObject backdropTable = NativeEditor.File.NewObject(NativeEditor.File, "CNEdEditorBackdrop_List", null, new Point(0, 0));
                HHBaseObject bg2DLayer = NativeEditor.File.NewObject(NativeEditor.File, "CNEdEditorBackdrop_Model3D", null, new Point(0, 0));
                List<HHBaseObjectLink> layerList = new List<HHBaseObjectLink>();
                layerList.Add(new HHBaseObjectLink(bg2DLayer.FullName));
                backdropTable["SceneLayers3D"].Value = layerList;

                NativeEditor["Backdrops"].Value = new HHBaseObjectLink(backdropTable.FullName);
            }

            // The link is read again so that a list created just above is used as well.
            var backdrops = (NativeEditor["Backdrops"].Value as HHBaseObjectLink).BaseObject;
            if (backdrops != null)
            {
                // The lists share the editor's ComEditor (ParticleEditor and MeshEditor each have one).
                ComEditor comEditor = ((dynamic)EntityEditor).m_ComEditor;
                // The order of these three calls sets the order of m_BackdropList. Each root fills
                // its properties right after it is added.
                var layers2D = new BackdropLayers2DList(backdrops, comEditor, null, true);
                m_BackdropList.Add(layers2D);
                layers2D.FillProperties();

                var layers3D = new SceneLayers3DList(backdrops, comEditor, null, "SceneLayers3D");
                m_BackdropList.Add(layers3D);
                layers3D.FillProperties();

                layers2D = new BackdropLayers2DList(backdrops, comEditor, null, false);
                m_BackdropList.Add(layers2D);
                layers2D.FillProperties();
            }

            // Bindings resolve against this control, which exposes m_BackdropList and
            // m_CurrentNode.
            DataContext = this;
        }

        // NodeContentClass_DAD Begin

        private void OnMouseLeave(Object sender, MouseEventArgs e)
        {
            // Leaving the control releases capture and cancels any drag, which also removes the
            // drop indicators.
            ReleaseMouseCapture();
            ClearDragDrop();
        }

        /// <summary>
        /// Remember the position of the mouse when pressed on an item
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Only arms the drag. StartDrag runs later, in the move handler, once the pointer
            // passes m_MinimumDragDistance.
            m_StartPoint = e.GetPosition(null);
            m_CanDrag = true;
        }

        private void OnPreviewMouseRightButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Right-clicking selects the node under the pointer. The sender's Tag must carry that
            // BackdropNode.
            var fe = sender as FrameworkElement;
            var abi = fe.Tag as BackdropNode;
            abi.IsSelected = true;
        }

        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            // The drop applies only when a drag is active and the last move found a valid parent.
            if (m_IsDragging && m_TargetParentNode != null)
            {
                // Removing the dragged node before reinserting shifts later siblings down by one,
                // so the index is lowered when the node sits before the target. Example:
                // children [A,B,C], A dragged below C gives index 3; A is at 0, so it is
                // reinserted at 2.
                int num = 0;
                int target = m_TargetIndex;
                foreach (var child in m_TargetParentNode.Childs)
                {
                    if (child == m_DraggedNode && num < m_TargetIndex)
                    {
                        target = (m_TargetIndex - 1);
                    }
                    num++;
                }
                // The parent receives the index already corrected for the dragged node's own
                // removal.
                m_TargetParentNode.OnDropNode(m_DraggedNode, target);
            }
            ClearDragDrop();
        }

        /// <summary>
        /// Resets every drag field and removes the adorners. Each path that ends or aborts a drag
        /// calls it.
        /// </summary>
        private void ClearDragDrop()
        {
            m_CanDrag = false;
            m_IsDragging = false;
            m_DraggedNode = null;
            m_TargetIndex = -1;
            m_TargetParentNode = null;
            DetachAdorners();
        }

        private void OnPreviewMouseMove(Object sender, MouseEventArgs e)
        {
            // If mouse is up then drag isn't active anymore so make sure it is off
            if (e.LeftButton == MouseButtonState.Pressed && m_CanDrag)
            {
                // A drag starts when X or Y moves more than 4 pixels from the press point. For
                // example, a press at (100,50) and a move to (103,55) give a Y difference of 5 >
                // 4, so StartDrag runs.
                if (!m_IsDragging)
                {
                    Point position = e.GetPosition(null);
                    if (System.Math.Abs(position.X - m_StartPoint.X) > m_MinimumDragDistance ||
                        System.Math.Abs(position.Y - m_StartPoint.Y) > m_MinimumDragDistance)
                    {
                        StartDrag(e);
                    }
                }
                else
                {
                    // While dragging, the target is found again on every move. The indicators are
                    // removed when no valid target lies under the pointer.
                    if (m_DraggedNode == null)
                    {
                        DetachAdorners();
                    }
                    else if (!FindTargetNodeIFP(new AMousePositionGetter(e), 0))
                    {
                        DetachAdorners();
                    }
                }
            }
            else if (m_IsDragging)
            {
                // Reached when the button is no longer pressed, or no drag is armed, while a drag
                // is flagged, so the stale drag is cleared.
                ClearDragDrop();
            }
        }

        private void OnItemDragOver(Object sender, DragEventArgs e)
        {
            // The Copy effect is set only when a target was found, its parent is a BackdropFolder
            // and the data carries a ContentBrowserItem.
            if (FindTargetNodeIFP(new AMousePositionGetter(e), 0) && m_TargetParentNode is BackdropFolder &&
                e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;
            }
        }

        private void OnItemDrop(Object sender, DragEventArgs e)
        {
            if (m_TargetParentNode != null && e.Data.GetDataPresent(typeof(ContentBrowserItem)))
            {
                BackdropFolder folder = null;
                // Mesh drops land in the 3D scene layers list, either when it is the target itself
                // or when it is the target's parent. Other targets insert nothing.
                if (m_TargetParentNode is SceneLayers3DList)
                    folder = m_TargetParentNode as BackdropFolder;
                else if (m_TargetParentNode.ParentNode is SceneLayers3DList)
                    folder = m_TargetParentNode.ParentNode as BackdropFolder;

                if (folder != null)
                {
                    ContentBrowserItem rItem = e.Data.GetData(typeof(ContentBrowserItem)) as ContentBrowserItem;
                    if (rItem.ResourceTypeID == EResourceType.Mesh)
                    {
                        Model3DNode.SelfInsert(folder, rItem);
                    }
                }
                // When the insertion leaves a transaction open on the file's action manager,
                // closing it is queued on the dispatcher, so it runs after this drop handler
                // returns.
                if(m_TargetParentNode.BaseObject.File.ActionManager.NPendingTransaction > 0)
                {
                    DispatcherHelper.GetCurrentDispatcher().BeginInvoke((Action)(m_TargetParentNode.BaseObject.File.ActionManager.EndLastTransaction));
                }
                ClearDragDrop();
            }
        }

        /// <summary>
        /// Hit-tests the tree at the pointer. When the item found for the given index is not a
        /// usable target, the method retries with the next index. It stops when TryFindFromPoint
        /// returns null, which clears the target and returns false.
        /// </summary>
        private bool FindTargetNodeIFP(AMousePositionGetter e, int index)
        {
            var tvi = TreeviewHelper.TryFindFromPoint<TreeViewItem>(_Environment, e.GetPosition(_Environment), index);
            if (tvi != null)
            {
                var bin = tvi.Tag as BackdropNode;
                // Start of treeview global dnd
                if (m_DraggedNode == null)
                {
                    // External content browser drag: the hit node becomes the parent and the item
                    // is appended after its last child.
                    if (e.DragEventArgs.Data.GetDataPresent(typeof(ContentBrowserItem)))
                    {
                        m_TargetParentNode = bin;
                        m_TargetIndex = m_TargetParentNode.Childs.Count;
                        AttachAdorners(tvi, null, true);
                        return true;
                    }
                }
                else
                {
                    // Normal global dnd
                    if (m_DraggedNode != bin && m_DraggedNode.IsTargetNodeCompatibleParent(bin))
                    {
                        m_TargetParentNode = bin;
                        m_TargetIndex = m_TargetParentNode.Childs.Count;
                        var item = tvi.ItemContainerGenerator.ContainerFromIndex((m_TargetIndex - 1)) as TreeViewItem;
                        AttachAdorners(tvi, item, true);
                        return true;
                    }
                    // Targeted node is a compatible sibling and his parent accept childs of draggednode
                    // Find position of the item and locate it above / below
                    // Find parent Item
                    if (m_DraggedNode != bin && m_DraggedNode.IsTargetNodeCompatibleSibling(bin) &&
                    m_DraggedNode.IsTargetNodeCompatibleParent(bin.ParentNode))
                    {
                        // Sibling case: the dragged node goes beside the hit node inside the hit
                        // node's parent.
                        m_TargetParentNode = ((bin.ParentNode) as BackdropNode);
                        if (m_TargetParentNode != null)
                        {
                            // The containing tree item of the hit item receives the parent
                            // highlight.
                            TreeViewItem TVItem = TreeviewHelper.TryFindParent<TreeViewItem>(tvi, 0);
                            m_TargetIndex = 0;
                            // The index becomes the hit node's position among its siblings. It
                            // ends at the child count if the node is not found.
                            foreach (var child in m_TargetParentNode.Childs)
                            {
                                if (child == bin)
                                {
                                    break;
                                }
                                m_TargetIndex++;
                            }

                            Point p = e.GetPosition(tvi);
                            // A pointer more than 10 pixels below the item's top inserts after it,
                            // otherwise before it. For example, with the hit node at index 2, p.Y
                            // = 14 gives index 3 and a bottom marker, while p.Y = 6 keeps index 2
                            // with a top marker.
                            if (p.Y > m_DragThreshold)
                            {
                                m_TargetIndex++;
                                AttachAdorners(TVItem, tvi, true);
                            }
                            else
                            {
                                AttachAdorners(TVItem, tvi, false);
                            }
                            return true;
                        }
                    }
                }
            }
            else
            {
                m_TargetParentNode = null;
                return false;
            }
            return FindTargetNodeIFP(e, (index + 1));
        }

        private void StartDrag(MouseEventArgs e)
        {
            // Only the selected node can be dragged, and only if it reports itself draggable.
            // Otherwise the move is ignored and the drag stays armed.
            if (m_CurrentNode != null && m_CurrentNode.IsDraggable)
            {
                m_IsDragging = true;
                m_DraggedNode = m_CurrentNode;
                // Capturing this control's subtree keeps mouse moves and the release coming to
                // these handlers while the drag is active.
                Mouse.Capture(this, CaptureMode.SubTree);
            }
        }

        private void DetachAdorners()
        {
            if (m_ParentAdorner != null)
            {
                // The layer saved when the adorner was attached is used for removal. Both
                // references are cleared, so repeated calls do nothing.
                m_SaveAdornerParent.Remove(m_ParentAdorner);
                m_SaveAdornerParent = null;
                m_ParentAdorner = null;
            }
            if (m_SiblingAdorner != null)
            {
                m_SaveAdornerSibling.Remove(m_SiblingAdorner);
                m_SaveAdornerSibling = null;
                m_SiblingAdorner = null;
            }
        }

        private void AttachAdorners(FrameworkElement parent, FrameworkElement sibling, bool isBottom)
        {
            // Removes the previous indicators first, so at most one parent and one sibling marker
            // show. isBottom affects only the sibling marker.
            DetachAdorners();
            if (sibling != null)
            {
                m_SiblingAdorner = new DragDropAdorner(sibling, isBottom);
                m_SaveAdornerSibling = AdornerLayer.GetAdornerLayer(sibling);
                m_SaveAdornerSibling.Add(m_SiblingAdorner);
            }
            if (parent != null)
            {
                m_ParentAdorner = new DragDropAdorner(parent);
                m_SaveAdornerParent = AdornerLayer.GetAdornerLayer(parent);
                m_SaveAdornerParent.Add(m_ParentAdorner);
            }
        }

        // NodeContentClass_DAD End 

        void OnBackdropChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            using (new Scope())
            {

                // The previous node is unselected and the docker cleared before the new node
                // replaces it.
                if (m_CurrentNode != null)
                {
                    m_CurrentNode.OnUnselect();
                    EntityEditor.ToolDocker.ClearEditor();
                }
                m_CurrentNode = e.NewValue as BackdropNode;

                if (m_CurrentNode == null)
                {
                    _PG.SelectedObject = null;
                }
                else if (m_CurrentNode.BaseObject.HandlerName == "CNEdEditorBackdrop_Light")
                {
                    var propertyItems = m_CurrentNode.BaseObject.PropertyItems.Where(r => r.Category == "Light Properties" || r.Category == "3D Backdrops").ToList();
                    var internalItems = m_CurrentNode.BaseObject.PropertyItems.Where(r => r.Category == "Internal").ToList();

                    HHBaseObject internalLight = null;
                    foreach (PropertyItem prop_item in internalItems)
                    {
                        if (prop_item.Description == "Internal light factory")
                        {
                            internalLight = (prop_item.Value as HHBaseObjectLink).BaseObject;
                            break;
                        }
                    }
                    if (internalLight != null)
                    {
                        internalItems = internalLight.PropertyItems.Where(r => r.Category == "Factory properties").ToList();
                        foreach (PropertyItem prop_item in internalItems)
                        {
                            propertyItems.Add(prop_item);
                        }
                    }
                    _PG.SelectedObject = propertyItems;
                }
                else
                {
                    // Other nodes show all properties except "Internal". "3D Backdrops" properties
                    // are kept only for SceneLayers3D nodes.
                    _PG.SelectedObject = m_CurrentNode.BaseObject.PropertyItems.Where(r => r.Category != "Internal" && !(r.Category == "3D Backdrops" && !(m_CurrentNode is SceneLayers3D))).ToList();
                }

                ParticleEditor_Docker h = EntityEditor.ToolDocker;

                if (m_CurrentNode != null)
                {
                    // The selection is stored on the native editor by full name, or as null when
                    // nothing is selected. The node's RefreshEditor result becomes the docker's
                    // custom panel.
                    NativeEditor["SelectedBackdrop"].Value = m_CurrentNode.BaseObject.FullName;
                    h.AttachCustomPanel(m_CurrentNode.RefreshEditor());
                    m_CurrentNode.OnSelect();
                }
                else
                {
                    NativeEditor["SelectedBackdrop"].Value = null;
                    h.ClearEditor();
                }
            }
        }

        public void OnTreeViewPreviewKeyDown(object o, KeyEventArgs e)
        {
            // Space toggles expansion of the selected node and marks the key handled.
            if (e.Key == System.Windows.Input.Key.Space && m_CurrentNode != null)
            {
                BNode_Utils.Expand(_Environment, m_CurrentNode, !m_CurrentNode.IsExpanded);    //expand / reduce
                e.Handled = true;
            }
            if (e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Down)
            {
                if (m_CurrentNode != null)
                {
                    BackdropNode next = null;
                    // Up and Down pick the neighbouring node through BNode_Utils.
                    if (e.Key == System.Windows.Input.Key.Up) next = BNode_Utils.GetLeaveAbove(m_CurrentNode);
                    else if (e.Key == System.Windows.Input.Key.Down) next = BNode_Utils.GetLeaveBelow(m_CurrentNode);

                    // Selecting the node raises the tree's selection change, whose handler
                    // unselects the old node, updates the current node and selects the new one.
                    next.IsSelected = true;
                    e.Handled = true;
                }
            }
        }

        public void OnTreeViewKeyDown(object o, KeyEventArgs e)
        {
            // Delete runs the selected node's DeleteCommand with the node itself as parameter.
            // This happens in KeyDown, after the preview handler.
            if (e.Key == System.Windows.Input.Key.Delete && m_CurrentNode != null)
            {
                m_CurrentNode.DeleteCommand.Execute(m_CurrentNode);
            }
        }
    }
}
