/*
 * Editor tree node for a particle shape descriptor object, which is either a single shape or a
 * "CShapeDescriptorCollection" whose "SubShapes" array links become child nodes. The constructor
 * hooks "ShapeType" changes to refresh the icon, and on collections hooks "SubShapes" changes to
 * rebuild the parent's children. OnDispose removes the same handlers under the same HandlerName
 * check, so the two must stay paired. Explode, paste and delete wrap their object-file changes
 * between CreateAndRegisterGlobalTransaction and InvokeEndLastTransaction. The icon name is
 * derived from the integer ShapeType through ShapeTypeToIconName.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using HHActions;
using HHTools;
using HHTools.Utils;


namespace HHTools.Editors
{
    public class ParticleShapeDescriptor : ParticleNode
    {
        public HHTools.Utils.DelegateCommand AddShapeCommand { get; set; }
        public HHTools.Utils.DelegateCommand ExplodeToSubMeshes { get; set; }

        public ParticleShapeDescriptor(ParticleEditor b, ParticleNode parent, HHBaseObject desc)
            : base(b, parent, desc)
        {
            IsDraggable = true;
            AddShapeCommand = new DelegateCommand(OnAddShape);
            ExplodeToSubMeshes = new DelegateCommand(OnExplodeToSubMeshes);
            
            // The matching -= in OnDispose must use the same handler, or the field keeps a
            // reference to a disposed node.
            HHBaseObjectField fType = this.BaseObject["ShapeType"];
            fType.Notifiers += this.UpdateLayoutIconName;

            if (this.BaseObject.HandlerName == "CShapeDescriptorCollection")
            {
                HHBaseObjectField fSubShapes = this.BaseObject["SubShapes"];
                // When the sub-shape array changes, UpdateLayout rebuilds the parent's child
                // nodes, which recreates this node's children too.
                fSubShapes.Notifiers += this.UpdateLayout;
            }
        }

        public override void OnDispose()
        {
            HHBaseObjectField fType = this.BaseObject["ShapeType"];
            fType.Notifiers -= this.UpdateLayoutIconName;

            if (this.BaseObject.HandlerName == "CShapeDescriptorCollection")
            {
                HHBaseObjectField fSubShapes = this.BaseObject["SubShapes"];
                fSubShapes.Notifiers -= this.UpdateLayout;
            }
            base.OnDispose();
        }

        public override void GoToWiki()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.example/index.php/CParticleSamplerShape") { UseShellExecute = true });
        }

        public bool IsMeshType
        {
            get
            {
                // 7 is the shape type that ShapeTypeToIconName maps to "_Mesh".
                return BaseObject["ShapeType"].Value == 7;
            }
        }

        /// <summary>
        /// Does nothing unless the shape is a mesh. It passes this shape's MeshResource to the
        /// parent ParticleSamplerShape's AddMultipleMesh and then deletes this descriptor, all in
        /// one "Explodes Mesh" transaction. If the parent is not a ParticleSamplerShape, the
        /// transaction is opened and ended with no change.
        /// </summary>
        private void OnExplodeToSubMeshes()
        {
            if (IsMeshType)
            {
                this.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Explodes Mesh", "Explodes Mesh " + this.BaseObject.FullName, null);

                String meshName = this.BaseObject["MeshResource"].Value;

                ParticleSamplerShape shape = this.ParentNode as ParticleSamplerShape;
                if (shape != null)
                {
                    shape.AddMultipleMesh(meshName);
                    // Goes through OnDelete, so if the parent reports IsSingleShape, the parent
                    // sampler is deleted instead of only this descriptor.
                    OnDelete();
                }
                this.BaseObject.File.ActionManager.InvokeEndLastTransaction();
            }
        }

        /// <summary>
        /// The IsUpdating flag guards against re-entry: a notification raised while the refresh
        /// runs returns false instead of recursing, and a handled call returns true.
        /// </summary>
        public bool UpdateLayoutIconName(object o)
        {
            if (this.IsUpdating()) return false;
            this.SetIsUpdating(true);

            OnPropertyChanged("IconName");
            OnPropertyChanged("IsMeshType");
            // Makes the layers view re-read the current node so the new icon shows.
            m_Editor.ToolLayers.RefreshCurrentNode();

            this.SetIsUpdating(false);
            return true;
        }

        /// <summary>
        /// Uses the same re-entry guard. Refilling the parent replaces its child list, including
        /// this node's own entry.
        /// </summary>
        public bool UpdateLayout(object o)
        {
            if (this.IsUpdating()) return false;
            this.SetIsUpdating(true);

            ParentNode.FillProperties();

            this.SetIsUpdating(false);
            return true;
        }

        /// <summary>
        /// The type string follows ShapeType, so it changes whenever the shape type changes.
        /// </summary>
        public override string NodeType() { return IconName; }

        public override string NodeName()
        {
            if (this.BaseObject.HandlerName == "CShapeDescriptorCollection")
            {
                return "Shape Collection";
            }

            return "Shape";
        } 

        /// <summary>
        /// For example, 3 gives "CShapeDescriptor_Cylinder", and any value outside 0 to 8 gives the
        /// bare "CShapeDescriptor".
        /// </summary>
        public static string ShapeTypeToIconName(int shapeType)
        {
            String iconName = "CShapeDescriptor";
            switch (shapeType)
            {
                case 0: iconName += "_Box"; break;
                case 1: iconName += "_Sphere"; break;
                case 2: iconName += "_ComplexEllipsoid"; break;
                case 3: iconName += "_Cylinder"; break;
                case 4: iconName += "_Capsule"; break;
                case 5: iconName += "_Cone"; break;
                case 6: iconName += "_Plane"; break;
                case 7: iconName += "_Mesh"; break;
                case 8: iconName += "_Collection"; break;
            }
            return iconName;
        }

        public String IconName
        {
            get
            {
                int shapeType = this.BaseObject["ShapeType"].Value;
                return ShapeTypeToIconName(shapeType);
            }
        }

        public override void OnUnselect()
        {
        }

        /// <summary>
        /// On a collection, merges the clipboard text into this file, waits for the merge result,
        /// and links the merged shape descriptors into SubShapes inside a "Paste" transaction;
        /// index is not used in this branch. A non-collection whose parent is a shape descriptor
        /// forwards the paste with the same index. Any other case does nothing.
        /// </summary>
        public override void OnPaste(int index)
        {
            if (BaseObject != null && BaseObject.HandlerName == "CShapeDescriptorCollection")
            {
                using (new Scope())
                {
                    HHBaseObjectFile dst = BaseObject.File;
                    dst.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Paste Node", null);

                    String clpb = Clipboard.GetText();
                    List<HHBaseObject> ppl = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(dst, clpb);

                    foreach (var pp in ppl)
                    {
                        // Only unreferenced descriptors are linked, so one already linked from
                        // another pasted object, such as a sub-shape of a pasted collection, is
                        // not added a second time.
                        if (pp.IsTypeOf("CShapeDescriptor") && (pp.ReferencingObjects.Count == 0))
                        {
                            HHBaseObjectField f = BaseObject["SubShapes"];
                            HHBaseObjectArrayLink a = f.Value;
                            // The link refers to the pasted object by its full name.
                            a.Add(new HHBaseObjectLink(pp.FullName));
                        }
                    }
                    dst.ActionManager.InvokeEndLastTransaction();
                }
            }
            else if (this.ParentNode != null && (this.ParentNode is ParticleShapeDescriptor))
            {
                this.ParentNode.OnPaste(index);
            }
        }

        /// <summary>
        /// Only collections get children, and single shapes return early, leaving their child list
        /// untouched. Each linked sub-shape becomes a new descriptor node with this node as parent
        /// and is filled recursively, so nested collections expand at any depth. ReplaceChilds then
        /// swaps the whole list.
        /// </summary>
        public override void FillProperties()
        {
            if (BaseObject == null) return;
            if (BaseObject.HandlerName != "CShapeDescriptorCollection") return;

            List<AbstractNode> nodes = new List<AbstractNode>();

            HHBaseObjectField oClippers = this.BaseObject["SubShapes"];           
            // The elements are dynamic, so .BaseObject is resolved at runtime for each link.
            foreach (dynamic shape in oClippers.Value)
            {
                ParticleShapeDescriptor shapeDesc = new ParticleShapeDescriptor(this.m_Editor, this, shape.BaseObject);
                shapeDesc.FillProperties();
                nodes.Add(shapeDesc);
            }

            ReplaceChilds(nodes);
        }

        /// <summary>
        /// If the parent sampler shape holds only this shape, the whole sampler shape is deleted
        /// instead. Otherwise this object and its internally connected objects are deleted in a
        /// "Delete" transaction.
        /// </summary>
        public override void OnDelete()
        {
            ParticleSamplerShape pss = this.ParentNode as ParticleSamplerShape;
            if (pss != null && pss.IsSingleShape)
            {
                pss.OnDelete();
            }
            else
            {
                BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted " + BaseObject.Name, null);
                BaseObject.File.DeleteInternalConnectedObjects(BaseObject);
                BaseObject.File.ActionManager.InvokeEndLastTransaction();
            }
        }

        private void OnAddShape()
        {
            ActionShape.CreateShapeDescriptor(this.BaseObject);
        }

        /// <summary>
        /// Never accepts another node as a sibling drop target.
        /// </summary>
        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            return false;
        }

        /// <summary>
        /// Accepts a ParticleSamplersList as parent only when this node's parent is a
        /// ParticleSamplerShape with more than one child. With two children the target is accepted;
        /// with one it is refused.
        /// </summary>
        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            return (ParentNode is ParticleSamplerShape) && (ParentNode.Childs.Count > 1) && (nd is ParticleSamplersList);
        }
    }
}
