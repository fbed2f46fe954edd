/*
 * Each VirtualBlock shows one HHBaseObject as a node in a NodalEditor. It keeps a rectangle in
 * step with the object's Position and the rendered size, and builds its WPF Block visual lazily.
 * Static helpers turn editor link gestures into link values written onto input fields, as a single
 * HHBaseObjectLink or an HHBaseObjectArrayLink. Each value is the output owner's FullName, plus
 * ".FieldName" when the output has a field. Recursive walks over input links collect descendant
 * blocks, union their bounds and count sub-blocks. CreateVisual hooks the object and menu events,
 * DisposeVisual unhooks the position, size, edit and copy handlers, and Dispose tears down field
 * data, then the visual, then the block data.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HHTools;

namespace HHTools.Editors
{
    public class VirtualBlock : FrameworkElement, INodalEditorVirtualChild, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Canvas rectangle of the block. Its location follows BaseObject.Position, and its size
        /// follows the rendered visual. Blocks with LayerBlockData ignore both kinds of update.
        /// </summary>
        public Rect m_Rect;
        /// <summary>
        /// Null until CreateVisual runs, and null again after DisposeVisual; Visual returns this.
        /// </summary>
        public UserControl m_Block;
        public NodalEditor m_Editor { get; set; }

        /// <summary>
        /// Created in the constructor; InputFields and OutputFields simply forward to it.
        /// </summary>
        public BlockData m_Data;
        public List<InputFieldData> InputFields
        {
            get
            {
                return m_Data.InputFields;
            }

            set
            {
                m_Data.InputFields = value;
            }
        }

        public List<OutputFieldData> OutputFields
        {
            get
            {
                return m_Data.OutputFields;
            }

            set
            {
                m_Data.OutputFields = value;
            }
        }

#region Data modifications
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public VirtualBlock(HHBaseObject baseObject, NodalEditor editor)
        {
            m_Editor = editor;
            m_Data = new BlockData(baseObject, this);
            // The 100x200 size is a placeholder until the first SizeChanged replaces it with the
            // rendered size.
            this.m_Rect = new Rect(m_Data.BaseObject.Position, new Size(100, 200));
        }

        /// <summary>
        /// Subscribed to BaseObject.PositionChanged in CreateVisual, so it only runs for blocks
        /// whose visual has been built. The equality check stops BoundsChanged from being raised
        /// when nothing actually moved.
        /// </summary>
        private void OnPositionChanged()
        {
            if (m_Rect.Location == m_Data.BaseObject.Position) return;
            if (m_Data.LayerBlockData != null) return;
            m_Rect.Location = m_Data.BaseObject.Position;
            if (Visual != null)
            {
                Canvas.SetLeft(Visual, m_Rect.Left);
                Canvas.SetTop(Visual, m_Rect.Top);
            }
            if (BoundsChanged != null)
                BoundsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reorders only the visual field list; ArrayRearanged writes the order back to the object.
        /// Nothing happens unless both fields sit in the same array. Example: with [A,B,C], moving
        /// C onto A calls Move(2,0) and gives [C,A,B].
        /// </summary>
        public static void RearangeArray(InputFieldData fieldToMove, InputFieldData whereToInsert)
        {
            if (!fieldToMove.IsInArray || !whereToInsert.IsInArray) return;
            if (fieldToMove.ArrayParent != whereToInsert.ArrayParent) return;

            var parentArray = fieldToMove.ArrayParent;
            parentArray.Fields.Move(parentArray.Fields.IndexOf(fieldToMove), parentArray.Fields.IndexOf(whereToInsert));
        }

        /// <summary>
        /// Rebuilds the whole link array from the current order of Fields, skipping placement
        /// holders, and replaces the field's previous value. Example: output field "Out" on object
        /// "A.B" becomes the link "A.B.Out".
        /// </summary>
        public static void ArrayRearanged(ArrayInputFieldData arrayField)
        {
            HHBaseObjectArrayLink links = new HHBaseObjectArrayLink();
            arrayField.Fields.Where(f => !f.IsPlacementHolder).ToList().ForEach(link =>
                {
                    var linkedYo = link.LinkData.Output.OwnerObject.FullName + (link.LinkData.Output.Field != null ? "." + link.LinkData.Output.Field.Name : "");
                    links.Add(new HHBaseObjectLink(linkedYo));
                });

            // Value is reached through dynamic, so the assignment resolves at runtime against the
            // field's actual type.
            dynamic betterArrayField = arrayField.Field;
            betterArrayField.Value = links;
        }

        /// <summary>
        /// Handles three cases. A target inside an array must be a placement holder, and the link
        /// is inserted at its position. A target that is itself an array gets the link appended.
        /// Any other target has its single link replaced.
        /// </summary>
        public static void Link(OutputFieldData outputFieldData, InputFieldData inputFieldData)
        {
            if (inputFieldData.IsInArray)
            {
                if (inputFieldData is InputPlacementHolderData)
                {
                    var placementHolder = inputFieldData as InputPlacementHolderData;
                    // This index counts visual entries, placement holders included, so the insert
                    // below clamps it. Example: a holder at index 3 over a value with 2 links
                    // inserts at 2, the end.
                    int where = placementHolder.ArrayParent.Fields.IndexOf(placementHolder);

                    // The used holder is hidden and the array gets a fresh one, so another link
                    // can be dropped.
                    placementHolder.IsVisible = false;
                    placementHolder.ArrayParent.ResetPlacementHolder();

                    var linkedYo = outputFieldData.OwnerObject.FullName + (outputFieldData.Field != null ? "." + outputFieldData.Field.Name : "");

                    dynamic betterArrayField = inputFieldData.ArrayParent.Field;
                    dynamic arrayField = betterArrayField.Value;
                    arrayField.Insert(Math.Min(where, arrayField.Count), new HHBaseObjectLink(linkedYo));
                    // The changed array is assigned back so the change goes through the field's
                    // Value setter, as in the other branches.
                    betterArrayField.Value = arrayField;

                    // Rebuilds the array's visual link state from the value that was just written.
                    inputFieldData.ArrayParent.RefreshLink();

                    return;
                }
                // Only placement holders accept links inside an array; any other element throws.
                throw new Exception();
            }

            var linkedTo = outputFieldData.OwnerObject.FullName + (outputFieldData.Field != null ? "." + outputFieldData.Field.Name : "");
            if (inputFieldData.IsArray)
            {
                dynamic betterArrayField = inputFieldData.Field;
                HHBaseObjectArrayLink arrayLink = (betterArrayField.Value as HHBaseObjectArrayLink);
                arrayLink.Add(new HHBaseObjectLink(linkedTo));
                betterArrayField.Value = arrayLink;
            }
            else
            {
                dynamic betterClassField = inputFieldData.Field;
                betterClassField.Value = new HHBaseObjectLink(linkedTo);
            }
        }

        /// <summary>
        /// Collects blocks whose outputs feed this block's inputs, including array elements. A link
        /// counts only if its LinkData, Output and OwnerVisualBlock are all non-null. With direct
        /// true only one level is returned. With false the walk is depth-first, each child followed
        /// by its descendants. A block reached through two links appears twice, which is why
        /// MoveAllBlocksWithDeta calls Distinct.
        /// </summary>
        public List<VirtualBlock> GetChildrenBlocks(bool direct)
        {
            List<VirtualBlock> subBlocks = new List<VirtualBlock>();
            foreach (var inField in InputFields)
            {
                if (inField.IsArray)
                {
                    var arrayInField = inField as ArrayInputFieldData;
                    foreach (var item in arrayInField.Fields)
                    {
                        if (item.Linked && item.LinkData != null && item.LinkData.Output != null && item.LinkData.Output.OwnerVisualBlock != null)
                        {
                            var block = item.LinkData.Output.OwnerVisualBlock;
                            subBlocks.Add(block);
                            if (!direct)
                            {
                                subBlocks.AddRange(block.GetChildrenBlocks(direct));
                            }
                        }
                    }
                }
                else
                {
                    if (inField.Linked && inField.LinkData != null && inField.LinkData.Output != null && inField.LinkData.Output.OwnerVisualBlock != null)
                    {
                        var block = inField.LinkData.Output.OwnerVisualBlock;
                        subBlocks.Add(block);
                        if (!direct)
                        {
                            subBlocks.AddRange(block.GetChildrenBlocks(direct));
                        }
                    }
                }
            }
            return subBlocks;
        }

        /// <summary>
        /// Example: own (0,0,100,200) and a child at (300,50,100,200) give (0,0,400,250).
        /// </summary>
        public Rect GlobalBounds()
        {
            var rect = this.Bounds;
            
            var children = GetChildrenBlocks(false);
            foreach (var item in children)
            {
                rect.Union(item.Bounds);
            }

            return rect;
        }

        /// <summary>
        /// Counts this block as 1. Each linked input or array element adds the recursive count of
        /// its feeding block, or 1 when the link has no visual block. Unlike GetChildrenBlocks,
        /// links without a visual still count. Example: one input linked to a leaf block and one to
        /// an object with no visual gives 1+1+1 = 3.
        /// </summary>
        public uint ListSubBlocksCount()
        {
            uint count = 1;
            foreach (var inField in InputFields)
            {
                if (inField.IsArray)
                {
                    var arrayInField = inField as ArrayInputFieldData;
                    foreach (var item in arrayInField.Fields)
                    {
                        if (item.Linked)
                        {
                            if (item.LinkData != null && item.LinkData.Output != null && item.LinkData.Output.OwnerVisualBlock != null)
                            {
                                var block = item.LinkData.Output.OwnerVisualBlock;
                                count += block.ListSubBlocksCount();
                            }
                            else
                            {
                                count += 1;
                            }
                        }
                    }
                }
                else
                {
                    if (inField.Linked)
                    {
                        if (inField.LinkData != null && inField.LinkData.Output != null && inField.LinkData.Output.OwnerVisualBlock != null)
                        {
                            var block = inField.LinkData.Output.OwnerVisualBlock;
                            count += block.ListSubBlocksCount();
                        }
                        else
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        public Rect Bounds
        {
            get
            {
                return m_Rect;
            }
        }

        /// <summary>
        /// Sets the rectangle and canvas position directly without writing BaseObject.Position.
        /// Layer blocks stay put.
        /// </summary>
        public void Move(Point at)
        {
            if (m_Data.LayerBlockData != null) return;
            m_Rect.X = at.X;
            m_Rect.Y = at.Y;
            if (Visual != null)
            {
                Canvas.SetLeft(Visual, m_Rect.Left);
                Canvas.SetTop(Visual, m_Rect.Top);
            }
            if (BoundsChanged != null)
                BoundsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes new positions to the objects themselves, not to the rectangles. Visuals follow
        /// later through PositionChanged. Targets come from the current rectangles: an X of 50 with
        /// a delta X of 10 gives 60. With onlyChildren true, only descendants move.
        /// </summary>
        public void MoveAllBlocksWithDeta(Point delta, bool onlyChildren)
        {
            if (!onlyChildren)
            {
                Point me = new Point(m_Rect.X + delta.X, m_Rect.Y + delta.Y);
                this.m_Data.BaseObject.Position = me;
            }
            // Distinct makes a block reached through several links move once, not by a multiple of
            // delta.
            var children = GetChildrenBlocks(false).Distinct();
            foreach (var item in children)
            {
                Point child = new Point(item.m_Rect.X + delta.X, item.m_Rect.Y + delta.Y);
                item.m_Data.BaseObject.Position = child;
            }
        }

        /// <summary>
        /// Raised by Move, OnPositionChanged and OnBlockSizeChange.
        /// </summary>
        public event EventHandler BoundsChanged;
#endregion

        public UIElement Visual
        {
            get
            {
                return m_Block;
            }
        }

        /// <summary>
        /// Builds and wires the visual only once; later calls return the same element until
        /// DisposeVisual clears it.
        /// </summary>
        public UIElement CreateVisual()
        {
            if (m_Block == null)
            {
                Block blok = new Block(m_Data);
                m_Data.BaseObject.PositionChanged += OnPositionChanged;
                blok.SizeChanged += OnBlockSizeChange;
                blok._BlockMenuEdit.Click += _BlockMenuEdit_Click;
                blok._BlockCopyReference.Click += _BlockCopyReference_Click;
                // "Convert to" offers the other handlers that share a base class with this object.
                foreach (HHBaseObjectHandler h in m_Data.BaseObject.BaseClassHandlers.SelectMany(b => b.DummyBaseObject.ExposedChildClassHandlers).Distinct())
                {
                    // The object's current handler is left out of the "Convert to" list.
                    if (h.PublishedName == m_Data.BaseObject.HandlerName)
                        continue;
                    MenuItem item = new MenuItem { Header = h.PublishedName, Tag = h };
                    item.Click += _BlockMenuEdit_ConvertTo;
                    blok._BlockConvertTo.Items.Add(item);
                }
                m_Block = blok;
            }
            return m_Block;
        }

#region Convert to...
        /// <summary>
        /// Creates an object of the chosen handler in the block's file at the same position, and
        /// copies common field values whose runtime types match. It then deletes the old object,
        /// keeps a user-set name, and re-links the inputs that pointed at the old object. The file
        /// passed in only receives the change notification.
        /// </summary>
        private void ConvertTo(HHBaseObjectFile file, HHBaseObjectHandler handler, VirtualBlock sb)
        {
            var newObject = AsyncBaseObjectResult.WaitingNewBaseObject(sb.m_Data.BaseObject.File, handler.PublishedName, null, sb.m_Data.BaseObject.Position);

            string nc = sb.m_Data.BaseObject.Name;
            var valid = sb.m_Data.BaseObject.IsAutoBuiltName;

            // For an input inside an array, the array's own field is recorded, so the new object
            // is later appended to that array rather than put in the old element's slot.
            List<HHBaseObjectField> connectedFields = new List<HHBaseObjectField>();
            if (sb.m_Data.BaseClassField != null)
            {
                var connectedInputs = sb.m_Data.BaseClassField.InputFieldsConnectedTo;
                foreach (var inField in connectedInputs)
                {
                    if (inField.Field != null)
                    {
                        connectedFields.Add(inField.Field);
                    }
                    else if (inField.ArrayParent != null && inField.ArrayParent.Field != null)
                    {
                        connectedFields.Add(inField.ArrayParent.Field);
                    }
                }
            }

            var objects = new List<HHBaseObject>() { sb.m_Data.BaseObject, newObject };
            var commonFields = HHBaseObject.GetCommonFields(objects).ToList();
            foreach (var common in commonFields)
            {
                // A common field whose value types differ between the two objects keeps the new
                // object's default.
                if (newObject[common.Key].Value.GetType() == sb.m_Data.BaseObject[common.Key].Value.GetType())
                {
                    newObject[common.Key].Value = sb.m_Data.BaseObject[common.Key].Value;
                }
            }

            sb.m_Data.BaseObject.Delete();

            // An auto-built name is not carried over; only a name the user set is copied to the
            // new object.
            if (!valid)
            {
                newObject.Name = nc;
            }

            // Links are restored only where CanBePlugInto accepts the new object; other
            // connections are dropped.
            foreach (var field in connectedFields)
            {
                if (field.IsArray)
                {
                    if (newObject.CanBePlugInto(field))
                    {
                        var arrayLink = field.Value as HHBaseObjectArrayLink;
                        arrayLink.Add(new HHBaseObjectLink(newObject.FullName));
                        field.Value = arrayLink;
                    }
                }
                else if (newObject.CanBePlugInto(field))
                {
                    field.Value = new HHBaseObjectLink(newObject.FullName);
                }
            }

            // Set true by _BlockMenuEdit_ConvertTo. Since it is cleared after each conversion,
            // with several selected blocks it is already false after the first one, and the file
            // is notified once per block.
            m_Editor.isUpdating = false;
            file.BaseObjectsInFileChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Converts every selected block, not only the one clicked, using this block's file for
        /// notifications.
        /// </summary>
        private void _BlockMenuEdit_ConvertTo(object sender, RoutedEventArgs e)
        {
            m_Editor.isUpdating = true;
            var item = sender as MenuItem;
            var handler = item.Tag as HHBaseObjectHandler;
            var file = this.m_Data.BaseObject.File;

            foreach (VirtualBlock sb in m_Editor.m_SelectedBlocks)
            {
                ConvertTo(file, handler, sb);
            }
        }
        
#endregion
        /// <summary>
        /// Opens a specialised editor chosen by handler name. A meta block opens a nested
        /// NodalEditor that shares the property panel and docker. An expression opens a detached,
        /// docked script editor. A curve sampler opens a curve editor. Other handlers do nothing.
        /// </summary>
        private void _BlockMenuEdit_Click(object sender, RoutedEventArgs e)
        {
            if (m_Data.BaseObject.HandlerName == "CNEdMetaBlock")
            {
                var neweditor = new NodalEditor(m_Data.BaseObject);
                neweditor.ObjectProperties = m_Editor.ObjectProperties;
                neweditor.Docker = m_Editor.Docker;
                neweditor.Docker.AttachCustomPanel(neweditor);
            }
            else if (m_Data.BaseObject.HandlerName == "CCompilerSyntaxNodeExpression")
            {
                var obj = ScriptEditorInstance.GetScriptEditorInstanceFromObjectAndCreateIFN(null, m_Data.BaseObject);
                if (obj != null)
                {
                    obj.Detach();
                    m_Editor.Docker.AttachCustomPanel(obj);
                }
            }
            else if (m_Data.BaseObject.HandlerName == "CParticleSamplerCurve")
            {
                var obj = CurveEditor.CreateCurveEditor(m_Data.BaseObject.FullName, null, true, true);
                m_Editor.Docker.AttachCustomPanel(obj);
            }
        }

        private void _BlockCopyReference_Click(object sender, RoutedEventArgs e)
        {
            // FullName is the same string form used as a link target.
            System.Windows.Clipboard.SetText(m_Data.BaseObject.FullName);
        }

#region Disposing
        /// <summary>
        /// Works when no visual exists; the next CreateVisual builds a new one.
        /// </summary>
        public void DisposeVisual()
        {
            var blok = this.m_Block as Block;
            m_Data.BaseObject.PositionChanged -= OnPositionChanged;
            if (blok != null)
            {
                blok._BlockMenuEdit.Click -= _BlockMenuEdit_Click;
                blok._BlockCopyReference.Click -= _BlockCopyReference_Click;
            }
            if (m_Block != null)
                m_Block.SizeChanged -= OnBlockSizeChange;
            this.m_Block = null;
        }
        /// <summary>
        /// Adopts the rendered size, which replaces the 100x200 placeholder. Layer blocks ignore
        /// size changes.
        /// </summary>
        private void OnBlockSizeChange(object sender, SizeChangedEventArgs e)
        {
            if (m_Data.LayerBlockData != null) return;
            this.m_Rect.Width = this.m_Block.RenderSize.Width;
            this.m_Rect.Height = this.m_Block.RenderSize.Height;
            if (BoundsChanged != null)
                BoundsChanged(this, e);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool m_BlockDisposed = false;
        /// <summary>
        /// The flag makes repeated calls do nothing. Only a call with disposing true releases
        /// anything: the base-class field, then inputs and outputs (each disposed, then the list
        /// cleared), then the visual, then m_Data.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_BlockDisposed)
            {
                if (disposing)
                {
                    if (m_Data.BaseClassField != null)
                        m_Data.BaseClassField.Dispose();
                    this.m_Data.InputFields.ForEach(f => f.Dispose()); this.m_Data.InputFields.Clear();
                    this.m_Data.OutputFields.ForEach(f => f.Dispose()); this.m_Data.OutputFields.Clear();
                    DisposeVisual();
                    m_Data.Dispose();
                }
                m_BlockDisposed = true;
            }
        }
        #endregion
    }
}
