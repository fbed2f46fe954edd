/*
 * A tree node for one backdrop layer, backed by a base object whose fields it reads and writes:
 * IsVisible, LayerName, UniformScale, Position and EulerOrientation. Selecting the node and
 * refreshing its properties both push state to the native editor through dynamic calls on
 * m_Editor. Visibility writes run inside a transaction on the file's action manager. The static
 * PasteObject merges clipboard JSON into the file and inserts only objects whose handler the
 * folder's native handler exposes as a child class.
 */
using HHTools.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace HHTools.Editors
{
    public class BackdropNode : AbstractNode
    {
        public NodeEditor_Backdrop m_Editor;
        protected HHTools.Resources.AbstractResourceType ResourceType;
        protected string TargetFieldName;
        protected EntityEditor_EntrySelector m_EntrySelector;
        
        /// <summary>
        /// Called through dynamic, so the native editor's SelectNode member is resolved only at
        /// runtime.
        /// </summary>
        public override void OnSelect()
        {
            ((dynamic)m_Editor).m_NativeEditor.SelectNode(IntPtr.Zero, IntPtr.Zero);
        }

        public BackdropNode(AbstractNode parent, ComEditor cEd)
            : base(parent, null, cEd)
        {
            IsDraggable = true;
            HookExpandedStateOnBaseObjectMinificationMode = false;
        }

        #region Context menu

        /// <summary>
        /// Each value is written through the field setter, so the target's notifiers fire for every
        /// one of the five fields. The method is virtual so subclasses can copy further fields.
        /// </summary>
        public virtual void CopyFields(BackdropNode node)
        {
            BaseObject["IsVisible"].Value = node.BaseObject["IsVisible"].Value;
            BaseObject["LayerName"].Value = node.BaseObject["LayerName"].Value;
            BaseObject["UniformScale"].Value = node.BaseObject["UniformScale"].Value;
            BaseObject["Position"].Value = node.BaseObject["Position"].Value;
            BaseObject["EulerOrientation"].Value = node.BaseObject["EulerOrientation"].Value;
        }
        #endregion


        //functions defined by the compatibility interfaces

        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            // A move is accepted only when both the target and the current parent are backdrop
            // folders. Their child list names must also match, or both must contain "2D", so two
            // different 2D lists are interchangeable but a 2D list and a non-2D list are not.
            var backdropFolder = nd as BackdropFolder;
            if (backdropFolder != null)
            {
                //if the backdrop is in a backdrop folder
                var destinationFolder = ParentNode as BackdropFolder;
                if (destinationFolder != null)
                {
                    //if the parent folder is compatible with the node
                    if (backdropFolder.ChildListFieldName == destinationFolder.ChildListFieldName ||
                        (backdropFolder.ChildListFieldName.Contains("2D") && destinationFolder.ChildListFieldName.Contains("2D")))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override string NodeName()
        {
            // The tree label is the layer name stored on the object, not the object's own name.
            return BaseObject["LayerName"].Value;
        }

        /// <summary>
        /// Hooked on LayerName by the layer rows, so that a rename refreshes the row's label.
        /// </summary>
        protected bool OnLayerNameChanged(object newValue)
        {
            OnPropertyChanged("Name");
            return true;
        }

        public override bool HasVisibility { get { return true; } }

        protected override bool? OnGetVisibility()
        {
            return BaseObject["IsVisible"].Value;
        }

        /// <summary>
        /// The tree's three-state box also offers the indeterminate state, which hides the layer.
        /// </summary>
        protected override void OnSetVisibility(bool? visibility)
        {
            using (new Scope())
            {
                BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("SetVisibility", "SetVisibility Node", null);
                // Both null and false store false, so only an explicit true makes the layer
                // visible.
                BaseObject["IsVisible"].Value = visibility == true;
                BaseObject.File.ActionManager.InvokeEndLastTransaction();
            }
        }

        public override List<PropertyItem> GetProperties()
        {
            if (BaseObject != null)
            {
                // retrieve all properties...
                return HBOProperties.BuildPropertyItems(BaseObject).Where(r => !r.Category.Contains("Internal")).ToList();
            }
            return new List<PropertyItem>();
        }

        

        public override Panel RefreshProperties()
        {
            ((dynamic)m_Editor).m_NativeEditor["SelectedBackdrop"].Value = this.BaseObject.FullName;
            return base.RefreshProperties();
        }

        public override void FillProperties()
        {
            foreach (var child in Childs)
            {
                child.FillProperties();
            }
            // Set on every call, even when there are no children.
            m_ComEditor.IsDirty = true;
        }

        /// <summary>
        /// Paste an object from the clipboard to the BackdropFolder
        /// </summary>
        public static void PasteObject(BackdropNode node, string nativeHandlerName, string chilListFieldName, int index)
        {
            using (new Scope())
            {
                node.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Backdrop_Paste", "Paste a backdrop in the backdrop list");
                string jsonString = Clipboard.GetText();
                List<HHBaseObject> newObjects = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(node.BaseObject.File, jsonString);
                foreach (var newObject in newObjects)
                {
                    foreach (var handlerPair in HHBaseObjectManager.BaseObjectHandlers[nativeHandlerName].DummyBaseObject.ExposedChildClassHandlers)
                    {
                        if (newObject.HandlerName == handlerPair.PublishedName && newObject.ReferencingObjects.Count == 0)
                        {
                            // The new layer name is worked out before insertion, from the pasted
                            // object's own LayerName.
                            string newName = AbstractNode.FindNextPasteName(node.BaseObject.File, newObject["LayerName"].Value, node);

                            AbstractNode.InsertParticleNode(node.BaseObject, newObject, chilListFieldName, index);
                            var list = (node.BaseObject[chilListFieldName].Value as HHBaseObjectArrayLink);
                            // A negative index is taken to mean the object went to the end, so the
                            // last entry is the one renamed. After that the index is no longer
                            // negative for any later pasted object.
                            if (index < 0)
                                index = list.Count - 1;
                            list[index].BaseObject["LayerName"].Value = newName;
                            // Stops at the first matching handler, so each object is inserted at
                            // most once.
                            break;
                        }
                    }
                }
                node.BaseObject.File.ActionManager.InvokeEndLastTransaction();
            }
        }
    }
}
