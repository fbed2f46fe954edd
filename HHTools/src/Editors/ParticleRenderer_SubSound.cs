/*
 * Represents one sound descriptor as a draggable leaf node under a sound renderer node in the
 * particle editor tree, with its deletion and drop-target rules.
 */
namespace HHTools.Editors
{
    public class ParticleRenderer_SubSound : ParticleNode
    {
        public ParticleRenderer_SubSound(ParticleEditor b, ParticleNode parent, HHBaseObject r)
            : base(b, parent, r)
        {
            IsDraggable = true;
        }

        public override void OnDispose()
        {
            base.OnDispose();
        }
        public override string NodeName()
        {
            return "Particle renderer sound";
        }

        public override void OnDelete()
        {
            // Deleting the object and its connected internal objects is grouped in one transaction
            // on the file's action manager.
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted " + BaseObject.Name);

            BaseObject.File.DeleteInternalConnectedObjects(BaseObject);

            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }
        public override void FillProperties()
        {
        }

        /// <summary>
        /// Dragging accepts only a sound renderer as the new parent and only another sub-sound node
        /// as a sibling, so sounds cannot be moved under other node types.
        /// </summary>
        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {

            if (nd is ParticleRenderer_Sound)
            {
                return true;
            }
            return false;
        }
        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            if (nd is ParticleRenderer_SubSound)
            {
                return true;
            }
            return false;
        }
    }
}
