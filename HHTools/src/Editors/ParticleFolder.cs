/*
 * Keeps this node's children in step with the folder object's "ChildList" link array. A notifier
 * on that field rebuilds the children through FillProperties, and the updating flag keeps a
 * rebuild from starting inside another one. Detach, drop and paste edit the link array and then
 * assign a new array back to the field. The kind of each child node is chosen from the type of the
 * object its link targets.
 */
using System.Collections.Generic;
using HHTools.Utils;

namespace HHTools.Editors
{
    /// <summary>
    /// A folder of the effect tree (CActionFactoryWithChilds and its sequential/random kinds):
    /// its "ChildList" holds folders, layers, sounds and decals, shown as child nodes.
    /// </summary>
    public class ParticleFolder : ParticleNode
    {
        public ParticleEffect ParticleEffect;

        public DelegateCommand NewLayerCommand { get; set; }
        public DelegateCommand NewFolderCommand { get; set; }
        public DelegateCommand NewDecalCommand { get; set; }

        public ParticleFolder(ParticleEditor ed, ParticleNode parent, ParticleEffect ps, HHBaseObject folder) : base(ed, parent, folder)
        {
            ParticleEffect = ps;
            // The effect's own root folder (OnSpawn) stays in place: it is neither dragged nor deleted.
            IsDraggable = !(parent is ParticleEffect);
            NewLayerCommand = new DelegateCommand(() => CreateLayerAction.Execute(BaseObject, "ChildList"));
            NewFolderCommand = new DelegateCommand(() => CreateFolderAction.Execute(BaseObject));
            NewDecalCommand = new DelegateCommand(() => CreateDecalAction.Execute(BaseObject));
            // The delegate keeps this node reachable from the field until OnDispose removes it.
            BaseObject["ChildList"].Notifiers += UpdateLayout;
        }

        public override void OnDispose()
        {
            BaseObject["ChildList"].Notifiers -= UpdateLayout;
            base.OnDispose();
        }

        public bool UpdateLayout(object o)
        {
            // Returns false without rebuilding while a rebuild is already running, so a ChildList
            // change made during FillProperties does not recurse.
            if (IsUpdating())
                return false;
            SetIsUpdating(true);
            FillProperties();
            SetIsUpdating(false);
            return true;
        }

        public override string NodeName()
        {
            return BaseObject.Name;
        }

        public override void FillProperties()
        {
            List<AbstractNode> childs = new List<AbstractNode>();
            foreach (HHBaseObjectLink l in BaseObject["ChildList"].Value as HHBaseObjectArrayLink)
            {
                HHBaseObject o = l.BaseObject;
                ParticleNode n;
                // A link whose target cannot be resolved still gets a plain, unfilled node, so
                // there is one child per ChildList entry. The three folder kinds are tested first,
                // then sound and decal; any other type becomes a ParticleLayer.
                if (o == null)
                    n = new ParticleNode(m_Editor, this, o);
                else if (o.IsTypeOf("CActionFactoryWithChilds") || o.IsTypeOf("CActionFactoryWithSequentialChilds") || o.IsTypeOf("CActionFactoryWithRandomChilds"))
                    n = new ParticleFolder(m_Editor, this, ParticleEffect, o);
                else if (o.IsTypeOf("CActionFactorySound"))
                    n = new SoundLayer(m_Editor, this, ParticleEffect, o);
                else if (o.IsTypeOf("CActionFactoryDecalSpawner"))
                    n = new DecalLayer(m_Editor, this, ParticleEffect, o);
                else
                    n = new ParticleLayer(m_Editor, this, ParticleEffect, o);
                if (o != null)
                    n.FillProperties();
                childs.Add(n);
            }
            ReplaceChilds(childs);
            // m_ComEditor is marked dirty after every rebuild, the first fill included.
            m_ComEditor.IsDirty = true;
        }

        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            // True for folder-type nodes other than this folder itself.
            return nd.IsKindOfLayerFolderType() && nd != this;
        }

        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            return nd.IsKindOfLayerType();
        }

        public override bool DetachNode(AbstractNode nodeToDetach)
        {
            HHBaseObjectArrayLink childs = BaseObject["ChildList"].Value as HHBaseObjectArrayLink;
            // Every link to the detached object is removed, duplicates included, and a new array
            // is assigned so the field takes the change.
            childs.RemoveAll((l) => l.BaseObject == nodeToDetach.BaseObject);
            BaseObject["ChildList"].Value = new HHBaseObjectArrayLink(childs);
            return true;
        }

        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {
            // Rejects nodes that are not layer-type, and rejects this folder itself.
            if (!draggedNode.IsKindOfLayerType() || draggedNode == this)
                return false;
            HHBaseObject draggedObject = draggedNode.BaseObject;
            // Detaching from the old parent and inserting here form a single undo step.
            draggedObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drag&dropped node " + draggedObject.Name);
            draggedNode.ParentNode.DetachNode(draggedNode);
            HHBaseObjectArrayLink childs = BaseObject["ChildList"].Value as HHBaseObjectArrayLink;
            // Removing the link here as well leaves the dragged object linked exactly once after
            // the insert.
            childs.RemoveAll((l) => l.BaseObject == draggedObject);
            // The index applies to the list after that removal. With 3 links left, an index of 1
            // inserts at position 1, while 3 or -1 appends.
            if (index < 0 || index >= childs.Count)
                childs.Add(new HHBaseObjectLink(draggedObject.FullName));
            else
                childs.Insert(index, new HHBaseObjectLink(draggedObject.FullName));
            BaseObject["ChildList"].Value = new HHBaseObjectArrayLink(childs);
            draggedObject.File.ActionManager.InvokeEndLastTransaction();
            return true;
        }

        public override void OnPaste(int index)
        {
            // LayerGroups does the paste into ChildList at the given index.
            LayerGroups.PasteLayers(this, "ChildList", index);
        }

        public override void OnDelete()
        {
            // The effect's root folder is not draggable, so deleting it does nothing.
            if (IsDraggable)
                DeleteAction.Execute(this);
        }
    }
}
