/*
 * Mirrors a state's "Evolvers" links as child nodes. FillEvolvers rebuilds them on the first fill
 * and whenever the field notifies, and the updating flag keeps rebuilds from nesting. Detach, drop
 * and paste edit that link array and assign a new copy back to the field. Drop and paste wrap
 * their edits in one global transaction so they undo as a single step. The node is named after the
 * state's "StateName" field, not the object name.
 */
using System.Collections.Generic;
using HHTools.Utils;

namespace HHTools.Editors
{
    /// <summary>
    /// A state (CParticleState) of a particle descriptor: its "Evolvers" list is shown as child
    /// evolver nodes, which may be reordered, dropped in or added here.
    /// </summary>
    public class ParticleState : ParticleNode
    {
        public ParticleDescriptor m_Descriptor;
        public DelegateCommand<HHBaseObjectHandler> NewEvolverCommand { get; set; }

        public ParticleState(ParticleEditor ed, ParticleNode parent, ParticleDescriptor desc, HHBaseObject state) : base(ed, parent, state)
        {
            m_Descriptor = desc;
            // A new evolver is created from the chosen handler's published name and added to this
            // state's Evolvers list.
            NewEvolverCommand = new DelegateCommand<HHBaseObjectHandler>(h => EvolverHelper.NewEvolver(BaseObject, "Evolvers", h.PublishedName));
            // Removed again in OnDispose; until then the field's notifier list keeps this node
            // reachable.
            BaseObject["Evolvers"].Notifiers += UpdateLayout;
        }

        public override void OnDispose()
        {
            BaseObject["Evolvers"].Notifiers -= UpdateLayout;
            base.OnDispose();
        }

        public override string NodeName()
        {
            return BaseObject["StateName"].Value;
        }

        public bool UpdateLayout(object o)
        {
            // While the flag is set, a notification returns false and leaves the children as they
            // are.
            if (IsUpdating())
                return false;
            SetIsUpdating(true);
            FillEvolvers();
            SetIsUpdating(false);
            return true;
        }

        public override void FillProperties()
        {
            FillEvolvers();
        }

        /// <summary>
        /// Builds one node per linked evolver, by handler, as ParticleEvolverLocalSpace does for
        /// its ChildList.
        /// </summary>
        public void FillEvolvers()
        {
            List<AbstractNode> childs = new List<AbstractNode>();
            foreach (HHBaseObjectLink link in BaseObject["Evolvers"].Value as HHBaseObjectArrayLink)
            {
                HHBaseObject o = link.BaseObject;
                ParticleEvolver child;
                // An unresolved link adds a null child, so child positions stay aligned with the
                // links. Node classes do not always follow handler names: "_Spawner" becomes
                // ParticleEvolverTrail and "_Field" becomes ParticleEvolverSpline.
                if (o == null) { childs.Add(null); continue; }
                else if (o.IsTypeOf("CParticleEvolver_Spawner")) child = new ParticleEvolverTrail(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_Script")) child = new ParticleEvolverScript(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_Field")) child = new ParticleEvolverSpline(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_Collisions")) child = new ParticleEvolverCollisions(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_Attractor")) child = new ParticleEvolverAttractor(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_Projection")) child = new ParticleEvolverProjection(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_Physics")) child = new ParticleEvolverPhysics(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_SpatialInsertion")) child = new ParticleEvolverSpatialInsertion(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_Flocking")) child = new ParticleEvolverFlocking(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_LimitDistance")) child = new ParticleEvolverLimitDistance(m_Editor, this, this, o);
                else if (o.IsTypeOf("CParticleEvolver_Localspace")) child = new ParticleEvolverLocalSpace(m_Editor, this, this, o);
                else { childs.Add(new ParticleEvolver(m_Editor, this, this, o)); continue; }
                // Only the specialised nodes are filled here; the fallback ParticleEvolver and
                // null entries skip FillProperties.
                child.FillProperties();
                childs.Add(child);
            }
            ReplaceChilds(childs);
        }

        public override bool DetachNode(AbstractNode nodeToDetach)
        {
            var links = BaseObject["Evolvers"].Value as HHBaseObjectArrayLink;
            // Every link to the detached object goes, duplicates included; a new array is then
            // assigned so the field records the change.
            links.RemoveAll(l => l.BaseObject == nodeToDetach.BaseObject);
            BaseObject["Evolvers"].Value = new HHBaseObjectArrayLink(links);
            return true;
        }

        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {
            // Only evolver nodes can be dropped into a state.
            if (!(draggedNode is ParticleEvolver))
                return false;
            HHBaseObject draggedObject = draggedNode.BaseObject;
            // Set before the detach, so that if the evolver comes from this same state, the
            // detach's change to Evolvers does not rebuild mid-drop. The flag is cleared before
            // the final assignment so that assignment can rebuild.
            SetIsUpdating(true);
            draggedObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drag&dropped node " + draggedObject.Name);
            draggedNode.ParentNode.DetachNode(draggedNode);
            var links = BaseObject["Evolvers"].Value as HHBaseObjectArrayLink;
            // Removing the link here too leaves the dragged evolver linked exactly once.
            links.RemoveAll(l => l.BaseObject == draggedObject);
            // The index applies after that removal. With 4 links left, an index of 2 inserts at
            // position 2, while 4 or -1 appends.
            if (index < 0 || index >= links.Count)
                links.Add(new HHBaseObjectLink(draggedObject.FullName));
            else
                links.Insert(index, new HHBaseObjectLink(draggedObject.FullName));
            SetIsUpdating(false);
            BaseObject["Evolvers"].Value = new HHBaseObjectArrayLink(links);
            draggedObject.File.ActionManager.InvokeEndLastTransaction();
            return true;
        }

        /// <summary>
        /// Inserts the clipboard's evolvers that nothing links to, as ParticleEvolverLocalSpace
        /// does into its ChildList; merged objects are deleted when there is none.
        /// </summary>
        public override void OnPaste(int index)
        {
            HHBaseObjectFile file = BaseObject.File;
            file.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Pasted a ParticleEvolver from clipboard content");
            // Merges the clipboard text into this file and returns the objects it brought in.
            List<HHBaseObject> objs = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(file, System.Windows.Clipboard.GetText());
            // Evolvers that another merged object links to stay with that object; only
            // unreferenced ones are inserted here.
            List<HHBaseObject> evolvers = objs.FindAll(o => o.HandlerName.StartsWith("CParticleEvolver") && o.ReferencingObjects.Count == 0);
            // Each selected evolver is passed the same index.
            evolvers.ForEach(o => InsertParticleNode(BaseObject, o, "Evolvers", index));
            // The merge is kept out of the history, and so is its clean-up.
            HHActions.ActionManager.BeginDiscardActions();
            if (evolvers.Count == 0)
                objs.ForEach(o => o.Delete());
            HHActions.ActionManager.EndDiscardActions();
            // The Paste transaction is closed even when nothing was inserted.
            file.ActionManager.InvokeEndLastTransaction();
        }
    }
}
