/*
 * Shows a list of object links, stored in one field of the folder's own base object, as a tree of
 * child nodes. Subclasses choose the field through ChildListFieldName. FillProperties rebuilds the
 * children by turning each linked object's handler name into a node type, creating that node,
 * filling it and adding it. Drops and detaches edit the same link list and write a new array back
 * to the field. The expanded state is kept in a field of the parent node's base object, named by
 * IsExpandedFieldName, so both field names must be set before FillProperties, GetExpanded or
 * SetExpanded run.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using HHTools.Data;



namespace HHTools.Editors
{
    public class BackdropFolder : BackdropNode
    {
        /// <summary>
        /// Command bound from the view; each call runs OnNewBackdrop with the chosen handler.
        /// </summary>
        public HHTools.Utils.DelegateCommand<HHBaseObjectHandler> NewBackdropCommand { get; set; }
        public string IsExpandedFieldName { get; set; }
        
        /// <summary>
        /// Name of the field on BaseObject that holds the children's HHBaseObjectArrayLink. Every
        /// list method indexes BaseObject with it.
        /// </summary>
        public string ChildListFieldName = "";
        /// <summary>
        /// Handler name passed to BackdropNode.PasteObject when pasting into this folder.
        /// </summary>
        protected string NativeHandlerName = "";


        public BackdropFolder(AbstractNode parent, ComEditor cEd)
            :base(parent,cEd)
        {
            NewBackdropCommand = new HHTools.Utils.DelegateCommand<HHBaseObjectHandler>(OnNewBackdrop);
            // The folder itself cannot be dragged; only its children are moved into it.
            IsDraggable = false;
        }

        /// <summary>
        /// Derives a node type from the object's handler name. For example,
        /// "CNEdEditorBackdrop_Layer2D" splits into two parts, so it looks up Layer2DNode first in
        /// HHTools.Editors and then in HHTools.Data. A name with no underscore or several
        /// underscores, an unknown type, or a type that is not a BackdropNode yields null.
        /// </summary>
        BackdropNode CreateBackdropNode(HHBaseObject obj)
        {
            if (obj == null)
                return null;
            
            var handlerNameSplited = obj.HandlerName.Split('_');
            if (handlerNameSplited.Length == 2)
            {
                var typeNameToFind = handlerNameSplited[1] + "Node";
                var t = System.Type.GetType("HHTools.Editors." + typeNameToFind) ?? System.Type.GetType("HHTools.Data." + typeNameToFind);
                if (t != null)
                {
                    // The found type needs a constructor taking (object, editor, folder), or
                    // CreateInstance throws; FillProperties catches that.
                    var o = Activator.CreateInstance(t, obj, m_ComEditor, this);
                    return o as BackdropNode;
                }
            }
            return null;
        }

        public override void FillProperties()
        {
            // SceneLayers3D children unhook their notifiers before being dropped, so discarded
            // nodes stop reacting to object changes.
            foreach (var child in Childs.OfType<SceneLayers3D>())
                child.UnhookNotifiers();
            Childs.Clear();

            var refChildList = BaseObject[ChildListFieldName].Value as HHBaseObjectArrayLink;

            try
            {
                // If any child throws, the loop stops. Children added before the failure remain,
                // later ones are skipped, and only the message is printed.
                foreach (var layerRef in refChildList)
                {
                    BackdropNode nd = CreateBackdropNode(layerRef.BaseObject);
                    if (nd != null)
                    {
                        // The child gets this folder's editor before filling, so its own fill and
                        // property refresh can reach it.
                        nd.m_Editor = this.m_Editor;
                        nd.FillProperties();
                        Childs.Add(nd);
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("Exception occured : " + e.Message);
            }

            // The handler is removed first, so repeated fills keep a single subscription.
            if (ParentNode != null && ParentNode.BaseObject != null)
            {
                ParentNode.BaseObject[IsExpandedFieldName].Notifiers -= OnExpandedModified;
                ParentNode.BaseObject[IsExpandedFieldName].Notifiers += OnExpandedModified;
            }

            // The editor is marked dirty after every fill, including fills started by notifiers.
            m_ComEditor.IsDirty = true;
        }

        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            // Backdrop can't change parent.
            return false;
        }

        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            // Only other folders count as siblings.
            return nd is BackdropFolder;
        }


        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {

            BackdropNode backdropNode = draggedNode as BackdropNode;

            // The updating flag stays set through the field write at 120, so the subclasses'
            // UpdateLayout handlers, which check IsUpdating, skip a refill mid-drop.
            SetIsUpdating(true);
            using (new Scope())
            {
                if (backdropNode != null)
                {
                    HHBaseObject draggedObject = backdropNode.BaseObject;
                    // A single global transaction groups the detach, the removal and the
                    // insertion; it is closed at 122.
                    draggedObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Backdrop_DropNode", "Drop a node into the backdrop node", null);

                    // remove the nodeDragged node from the old parent.
                    draggedNode.ParentNode.DetachNode(draggedNode);

                    // remove it from its current parent childlist
                    var refChildList = BaseObject[ChildListFieldName].Value as HHBaseObjectArrayLink;
                    // The index applies to the list after removal. For [A,B,C] with A dropped at
                    // 2: removal gives [B,C], and the insert gives [B,C,A]. An index at or past
                    // Count appends.
                    refChildList.RemoveAll(l => l.BaseObject == draggedObject);

                    // and add it at the the right place in the new parent childlist
                    if (index > refChildList.Count)
                        refChildList.Add(new HHBaseObjectLink(draggedObject.FullName));
                    else
                        refChildList.Insert(index, new HHBaseObjectLink(draggedObject.FullName));

                    BaseObject[ChildListFieldName].Value = new HHBaseObjectArrayLink(refChildList);

                    draggedObject.File.ActionManager.InvokeEndLastTransaction();

                    // The flag has to be cleared here as well, because this path returns early.
                    SetIsUpdating(false);
                    return true;
                }
            }

            SetIsUpdating(false);
            return false;
        }

        /// <summary>
        /// Removes every link to the node's object and writes a new array back. It returns true
        /// even when nothing matched and leaves Childs for FillProperties to rebuild.
        /// </summary>
        public override bool DetachNode(AbstractNode nodeToDetach)
        {
            HHBaseObject draggedObject = nodeToDetach.BaseObject;

            var refChildList = BaseObject[ChildListFieldName].Value as HHBaseObjectArrayLink;
            refChildList.RemoveAll(l => l.BaseObject == draggedObject);
            BaseObject[ChildListFieldName].Value = new HHBaseObjectArrayLink(refChildList);

            return true;
        }

        public void OnNewBackdrop(HHBaseObjectHandler handler)
        {
            // Creation happens in CreateBackdropAction, using the handler's published name, this
            // folder's object and its list field.
            CreateBackdropAction.Execute(handler.PublishedName, BaseObject, ChildListFieldName);
        }


        /// <summary>
        /// True when a linked child whose handler name contains "CNEdEditorBackdrop" already has
        /// LayerName equal to name; null links are skipped.
        /// </summary>
        protected override bool BOContainsNameAsField(HHBaseObjectFile f, string name)
        {
            var refChildList = BaseObject[ChildListFieldName].Value as HHBaseObjectArrayLink;
            foreach (var childObjRef in refChildList)
            {
                var backdropObj = childObjRef.BaseObject;
                if (backdropObj != null && (backdropObj.HandlerName.Contains("CNEdEditorBackdrop")) && (backdropObj["LayerName"].Value == name))
                    return true;
            }
            return false;
        }


        public override void OnPaste(int index)
        {
            BackdropNode.PasteObject(this, NativeHandlerName, ChildListFieldName, index);
        }

        public override Panel RefreshProperties()
        {
            // Selecting a folder clears the native editor's SelectedBackdrop and shows no property
            // panel.
            if (m_Editor != null)
                m_Editor.m_NativeEditor["SelectedBackdrop"].Value = "";
            return null;
        }

        public override bool GetExpanded()
        {
            // Requires the parent to be a NodeEditor_Backdrop; otherwise nf is null and the read
            // throws. The value is cached in _IsExpanded.
            NodeEditor_Backdrop nf = ParentNode as NodeEditor_Backdrop;
            bool exp = nf.BaseObject[IsExpandedFieldName].Value;
            _IsExpanded = exp;
            return exp;
        }
        public override void SetExpanded(bool val)
        {
            _IsExpanded = val;
            ParentNode.BaseObject[IsExpandedFieldName].Value = val;
        }

        /// <summary>
        /// Subscribed in FillProperties. It forwards the cached _IsExpanded rather than re-reading
        /// the field.
        /// </summary>
        bool OnExpandedModified(object obj)
        {
            OnExpandedChanged(_IsExpanded);
            return true;
        }


    }
}
