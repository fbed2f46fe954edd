/*
 * Decal layer in the particle editor tree and its delete operation. DecalLayer is a draggable
 * track node with zero duration whose start time comes from the object's Delay field. Deleting it
 * goes through DeleteDecalAction, which removes the node from its parent and deletes the backing
 * object's connected internal objects inside one named transaction.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Net.Mime;
using System.Windows;

namespace HHTools.Editors
{
    public class DeleteDecalAction
    {

        public static void Execute(DecalLayer l)
        {
            // The transaction opens before any change and closes at the end, so the node removal
            // and the object deletion are recorded together.
            l.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("DeleteDecal", "Deletes decal " + l.BaseObject.Name, null);

            HHBaseObject llBaseObject = l.BaseObject;

            // The node leaves the tree before its object and connected objects are deleted.
            l.ParentNode.Childs.Remove(l);

            llBaseObject.File.DeleteInternalConnectedObjects(llBaseObject);

            l.BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }
    }

    public class DecalLayer : ParticleNode
    {
        public ParticleEffect ParticleEffect;

        protected override Brush GetDefaultBackgroundColor()
        {
            var colConverter = new System.Windows.Media.BrushConverter();
            // A new converter is built on every call, and decal nodes always get this fixed opaque
            // color.
            return (Brush)colConverter.ConvertFromString("#FF1414F0");
        }

        public DecalLayer(ParticleEditor b, ParticleNode parent, ParticleEffect ps, HHBaseObject l)
            : base(b, parent, l)
        {
            IsDraggable = true;
            ParticleEffect = ps;
            return;
        }

        public override string NodeName()
        {
            return BaseObject.Name;
        }

        public override float _GetDuration()
        {
            return 0;
        }
        public override float _GetStartTime()
        {
            // The Delay value is cast to float, so that field must hold a float.
            return (float)BaseObject["Delay"].Value;
        }
        public override bool _IsTrack()
        {
            return true;
        }
        /// <summary>
        /// A decal can only be dropped into folder-type nodes and placed beside layer-type nodes.
        /// </summary>
        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            return nd.IsKindOfLayerFolderType();
        }
        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            return nd.IsKindOfLayerType();
        }

        public override void FillProperties()
        {
        }

        public override void OnDelete()
        {
            DeleteDecalAction.Execute(this);
        }
    }
}
