/*
 * Shows the objects of a file, or the sub-blocks of one meta block, as blocks on a canvas, and
 * rebuilds that graph whenever the file's object list changes. The three mouse handlers share
 * m_LinkFrom and m_DragStart: a press either starts a link from an output connector or selects a
 * block and records a drag origin. A move shifts the selected blocks and captures the mouse. A
 * release either completes the link inside an undo transaction or, after a drag, writes the new
 * positions to the objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HHTools.Editors
{
    /// <summary>
    /// Graph view of an object file (or of the sub-blocks of one meta block): one VirtualBlock per
    /// object on a canvas, links drawn by the input fields. Click selects (Ctrl adds), dragging
    /// moves the selected blocks and writes their positions back to the objects.
    /// </summary>
    public class NodalEditor : ScrollViewer
    {
        public HHBaseObjectFile m_File;
        private HHBaseObject m_MetaBlock;
        public ObjectProperties ObjectProperties { get; set; }
        public NodalEditor_Docker Docker { get; set; }
        /// <summary>While true, changes of the file's object list do not rebuild the graph.</summary>
        public bool isUpdating;
        /// <summary>
        /// Maps each shown object to its block, so lookups by object and field searches go through
        /// this one map.
        /// </summary>
        public Dictionary<HHBaseObject, VirtualBlock> m_Blocks = new Dictionary<HHBaseObject, VirtualBlock>();
        public List<VirtualLink> m_Links = new List<VirtualLink>();
        public HHCanvas m_DesignerCanvas = new HHCanvas();
        /// <summary>
        /// Kept apart from m_Blocks, so unknown objects are disposed on rebuild but never selected,
        /// dragged or searched for fields.
        /// </summary>
        private List<VirtualUnknownBlock> m_UnknownBlocks = new List<VirtualUnknownBlock>();
        /// <summary>
        /// Null when no drag is pending. It is set on a press over a block and moved to the latest
        /// point on every move, so each move applies only its own increment.
        /// </summary>
        private Point? m_DragStart;
        /// <summary>
        /// Non-null only between a press on an output connector and the following release.
        /// </summary>
        private OutputFieldData m_LinkFrom;

        /// <summary>A copy, so callers may change the graph while going through it.</summary>
        public IEnumerable<VirtualBlock> m_SelectedBlocks
        {
            get { return m_Blocks.Values.Where(b => b.m_Data.IsSelected).ToList(); }
        }

        public NodalEditor(HHBaseObjectFile file)
        {
            m_File = file;
            Init();
        }

        /// <summary>
        /// With a meta block, only its sub-blocks are shown, and unknown objects are left out.
        /// </summary>
        public NodalEditor(HHBaseObject metaBlock)
        {
            m_MetaBlock = metaBlock;
            m_File = metaBlock.File;
            Init();
        }

        private void Init()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_DesignerCanvas.Background = Brushes.Transparent;
            Content = m_DesignerCanvas;
            m_DesignerCanvas.PreviewMouseLeftButtonDown += OnMouseDown;
            m_DesignerCanvas.MouseMove += OnMouseMove;
            m_DesignerCanvas.MouseLeftButtonUp += OnMouseUp;
            // The handler is attached before the first Rebuild, so later changes to the list are
            // picked up.
            m_File.BaseObjectsInFileChanged += OnObjectsInFileChanged;
            Rebuild();
        }

        private void OnObjectsInFileChanged(object sender, EventArgs e)
        {
            if (isUpdating)
                return;
            // The event may be raised off the UI thread, so the rebuild is then queued on the
            // dispatcher instead of touching the canvas directly.
            if (Dispatcher.CheckAccess())
                Rebuild();
            else
                Dispatcher.BeginInvoke(new Action(Rebuild));
        }

        private IEnumerable<HHBaseObject> ShownObjects()
        {
            // Null links in the meta block's array are skipped, so every returned object is
            // non-null.
            if (m_MetaBlock != null)
                return (m_MetaBlock["SubBlocks"].Value as HHBaseObjectArrayLink).Select(l => l.BaseObject).Where(o => o != null);
            // Objects grouped in a meta block are shown inside it, not at the top level.
            HashSet<HHBaseObject> grouped = new HashSet<HHBaseObject>();
            // Only objects whose handler name is exactly "CNEdMetaBlock" count as grouping others.
            foreach (HHBaseObject meta in m_File.Objects.Where(o => o.HandlerName == "CNEdMetaBlock"))
                foreach (HHBaseObjectLink l in meta["SubBlocks"].Value as HHBaseObjectArrayLink)
                    if (l.BaseObject != null)
                        grouped.Add(l.BaseObject);
            return m_File.Objects.Where(o => !grouped.Contains(o));
        }

        public void Rebuild()
        {
            // Old blocks are disposed and every list and the canvas are emptied, so each rebuild
            // starts from nothing.
            foreach (VirtualBlock b in m_Blocks.Values.ToList())
                b.Dispose();
            m_UnknownBlocks.ForEach(b => b.Dispose());
            m_UnknownBlocks.Clear();
            m_Blocks.Clear();
            m_Links.Clear();
            m_DesignerCanvas.Children.Clear();

            // Layer blocks frame blocks that must already be registered, so they come last.
            foreach (HHBaseObject o in ShownObjects().OrderBy(o => o.HandlerName == "CNEdLayerBlock"))
            {
                // OrderBy on a bool puts false first and is stable. For A, Layer, B the order
                // becomes A, B, Layer, so the other objects keep their file order.
                VirtualBlock block = new VirtualBlock(o, this);
                m_Blocks[o] = block;
                AddVisual(block);
            }
            // Links are refreshed only once every block exists, so a refresh can find any target's
            // output field.
            foreach (VirtualBlock block in m_Blocks.Values.ToList())
                if (block.InputFields != null)
                    block.InputFields.ForEach(f => f.RefreshLink());
            if (m_MetaBlock == null && m_File.UnknownObjects != null)
                foreach (HHUnknownBaseObject u in m_File.UnknownObjects)
                {
                    VirtualUnknownBlock block = new VirtualUnknownBlock(u.Name, u.Type, u.Position, this);
                    m_UnknownBlocks.Add(block);
                    AddVisual(block);
                }
        }

        /// <summary>
        /// The visual is placed at the top-left corner of the child's bounds.
        /// </summary>
        private void AddVisual(INodalEditorVirtualChild child)
        {
            UIElement v = child.CreateVisual();
            Canvas.SetLeft(v, child.Bounds.Left);
            Canvas.SetTop(v, child.Bounds.Top);
            m_DesignerCanvas.Children.Add(v);
        }

        /// <summary>
        /// Prefers the target block's own base class field. Otherwise it falls back to any output
        /// owned by the target with no field, or returns null.
        /// </summary>
        public OutputFieldData FindBaseClassField(HHBaseObject target)
        {
            VirtualBlock block;
            if (m_Blocks.TryGetValue(target, out block) && block.m_Data.BaseClassField != null)
                return block.m_Data.BaseClassField;
            // An object inside a meta block is reached through the output the meta block exposes.
            return FindOutputField(target, null);
        }

        /// <summary>
        /// Linear search over every block's outputs that returns the first match, or null when none
        /// matches.
        /// </summary>
        public OutputFieldData FindOutputField(HHBaseObject target, HHBaseObjectField field)
        {
            return m_Blocks.Values.Where(b => b.OutputFields != null).SelectMany(b => b.OutputFields)
                .FirstOrDefault(o => o.OwnerObject == target && o.Field == field);
        }

        /// <summary>
        /// Walks up the visual parents from the hit element and stops at the canvas. A click on
        /// empty canvas therefore yields null.
        /// </summary>
        private VirtualBlock BlockAt(DependencyObject d)
        {
            for (; d != null && d != m_DesignerCanvas; d = VisualTreeHelper.GetParent(d))
            {
                Block b = d as Block;
                if (b != null && b.Data != null)
                    return b.Data.OwnerBlock;
            }
            return null;
        }

        /// <summary>
        /// The walk stops at the enclosing Block, so only connectors nested inside a block are
        /// found.
        /// </summary>
        private static NodalEditorTools.Connector ConnectorAt(DependencyObject d)
        {
            for (; d != null && !(d is Block); d = VisualTreeHelper.GetParent(d))
                if (d is NodalEditorTools.Connector)
                    return (NodalEditorTools.Connector)d;
            return null;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing an output's connector starts a link, released on an input's connector.
            NodalEditorTools.Connector from = ConnectorAt(e.OriginalSource as DependencyObject);
            // Only output connectors start a link. A press on an input connector falls through to
            // selection.
            if (from != null && from.Field is OutputFieldData)
            {
                m_LinkFrom = (OutputFieldData)from.Field;
                m_DesignerCanvas.CaptureMouse();
                e.Handled = true;
                return;
            }
            VirtualBlock block = BlockAt(e.OriginalSource as DependencyObject);
            bool add = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
            // Without Ctrl, pressing an unselected block or empty space clears the selection,
            // while pressing an already selected block keeps the group so it can be dragged
            // together.
            if (!add && (block == null || !block.m_Data.IsSelected))
                foreach (VirtualBlock b in m_Blocks.Values)
                    b.m_Data.IsSelected = false;
            if (block == null)
                return;
            // Without Ctrl the block becomes selected. With Ctrl a selected block is deselected
            // and an unselected one is selected.
            block.m_Data.IsSelected = !add || !block.m_Data.IsSelected;
            if (ObjectProperties != null)
                ObjectProperties.SelectedObject = block.m_Data.BaseObject;
            // A drag origin is recorded only when the press hit a block.
            m_DragStart = e.GetPosition(m_DesignerCanvas);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_DragStart == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point p = e.GetPosition(m_DesignerCanvas);
            // Start (10,10) and a move to (15,12) give a delta of (5,2), and the new start is
            // (15,12).
            Vector delta = p - m_DragStart.Value;
            m_DragStart = p;
            // Capture is taken on the first move, which also tells OnMouseUp that a drag happened.
            if (!m_DesignerCanvas.IsMouseCaptured)
                m_DesignerCanvas.CaptureMouse();
            foreach (VirtualBlock b in m_SelectedBlocks)
                b.Move(b.m_Rect.Location + delta);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (m_LinkFrom != null)
            {
                m_DesignerCanvas.ReleaseMouseCapture();
                NodalEditorTools.Connector to = ConnectorAt(m_DesignerCanvas.InputHitTest(e.GetPosition(m_DesignerCanvas)) as DependencyObject);
                InputFieldData input = to != null ? to.Field as InputFieldData : null;
                // Inside an array only the placement holder takes a new link.
                if (input != null && (!input.IsInArray || input.IsPlacementHolder) && input.OwnerVisualBlock != m_LinkFrom.OwnerVisualBlock)
                {
                    // Opening the transaction before Link and ending it after groups the change
                    // into one undoable step.
                    m_File.ActionManager.CreateAndRegisterGlobalTransaction("Link", "Linked " + m_LinkFrom.OwnerObject.Name + " to " + input.OwnerObject.Name);
                    VirtualBlock.Link(m_LinkFrom, input);
                    m_File.ActionManager.InvokeEndLastTransaction();
                }
                // Cleared whether or not a link was made, so the next press starts fresh.
                m_LinkFrom = null;
                return;
            }
            // Positions are written only if the mouse was captured by a move, so a plain click
            // changes no object.
            if (m_DesignerCanvas.IsMouseCaptured)
            {
                m_DesignerCanvas.ReleaseMouseCapture();
                foreach (VirtualBlock b in m_SelectedBlocks)
                    b.m_Data.BaseObject.Position = b.m_Rect.Location;
            }
            m_DragStart = null;
        }
    }
}
