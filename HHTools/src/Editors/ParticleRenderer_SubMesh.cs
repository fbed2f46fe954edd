/*
 * Backs one mesh descriptor node that sits under a particle mesh renderer node in the particle
 * editor tree. It keeps a mesh index, which is shown through a derived display string.
 * Drag-and-drop is limited to mesh renderer parents and to sibling sub-mesh nodes. A command
 * splits a mesh file with several parts into one descriptor per part. Splitting and deleting each
 * run inside a single global transaction, which is opened on the file's action manager before the
 * edits and ended after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HHTools.Utils;
using System.Windows;

namespace HHTools.Editors
{
    public class ParticleRenderer_SubMesh : ParticleNode
    {
        public DelegateCommand ExplodeSubmeshesToDescriptorsCommand
        {
            get;
            set;
        }
        private int m_MeshId;
        public int MeshId
        {
            get { return m_MeshId; }
            set
            {
                m_MeshId = value;
                // Only MeshIdString is notified, so views bound to the display text refresh, for
                // example to "MeshId=3".
                OnPropertyChanged("MeshIdString");
            }
        }
        public string MeshIdString
        {
            get { return "MeshId=" + MeshId; }
        }

        public ParticleRenderer_SubMesh(ParticleEditor b, ParticleNode parent, HHBaseObject r, int meshId) : base(b, parent, r)
        {
            IsDraggable = true;

            ExplodeSubmeshesToDescriptorsCommand = new DelegateCommand(OnExplodeSubmeshesToDescriptors);
            MeshId = meshId;
        }
        public override void OnDispose()
        {
            base.OnDispose();
        }
        public override string NodeName()
        {
            return "Particle renderer mesh";
        }
        private void OnExplodeSubmeshesToDescriptors()
        {
            if (BaseObject == null)
                return;
            // This returns before any transaction is opened when the file has zero or one part,
            // because there is nothing to split.
            string filename = BaseObject["Mesh"].Value;
            List<string> names = EditorBackend.GetMeshSubNames(filename);
            if (names.Count <= 1)
                return;

            ParticleRenderer_Mesh pm = ParentNode as ParticleRenderer_Mesh;
            if (pm == null)
                return;

            // No return follows this point, so the transaction opened here always reaches its end
            // call.
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("ExplodeSubmeshes", "Explode submeshes");

            // Find parent mesh node
            HHBaseObject p = pm.BaseObject;
            HHBaseObjectArrayLink Meshes = p["Meshes"].Value;
            // The code looks for this node's own link in the parent's Meshes list. If no link is
            // found, nothing is edited, but the transaction still opens and closes.
            int foundIndex = -1;
            for (int i = 0; i < Meshes.Count; i++)
                if (Meshes[i].BaseObject == BaseObject)
                {
                    foundIndex = i;
                    break;
                }

            if (foundIndex != -1)
            {
                // The material and texture settings are read once here and then written into every
                // new descriptor.
                int materialId = BaseObject["Material"].Value;
                HHBaseObjectVector<string> MatParams = BaseObject["MaterialParametersFields"].Value;
                string Diffuse = BaseObject["Diffuse"].Value;
                string Normal = BaseObject["Normal"].Value;
                string Specular = BaseObject["Specular"].Value;
                HHBaseObjectVector<float> DiffuseColor = BaseObject["DiffuseColor"].Value;
                HHBaseObjectVector<float> AmbientColor = BaseObject["AmbientColor"].Value;

                // This descriptor keeps part 0, and the new ones take parts 1 to n-1.
                BaseObject["SubMeshId"].Value = 0;
                BaseObject["CustomName"].Value = names[0];
                for (int i = 1; i < names.Count; i++)
                {
                    HHBaseObject nMesh = AsyncBaseObjectResult.WaitingNewBaseObject(BaseObject.File, "CParticleRenderer_Mesh_Descriptor", null, new Point(0, 0));

                    nMesh["Mesh"].Value = filename;
                    nMesh["SubMeshId"].Value = i;
                    nMesh["CustomName"].Value = names[i];
                    nMesh["Material"].Value = materialId;
                    nMesh["MaterialParametersFields"].Value = MatParams;
                    nMesh["Diffuse"].Value = Diffuse;
                    nMesh["Normal"].Value = Normal;
                    nMesh["Specular"].Value = Specular;
                    nMesh["DiffuseColor"].Value = DiffuseColor;
                    nMesh["AmbientColor"].Value = AmbientColor;

                    // Inserting at foundIndex + i keeps the parts in order after the original. For
                    // example, with the original at index 2 and three names, the new links go to
                    // indices 3 and 4.
                    Meshes.Insert(foundIndex + i, new HHBaseObjectLink(nMesh.FullName));
                }
                // Writes the edited list back to the parent's Meshes field.
                p["Meshes"].Value = Meshes;
            }

            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            // Only mesh renderer nodes are accepted as drop parents.
            if (nd is ParticleRenderer_Mesh)
                return true;
            return false;
        }

        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            if (nd is ParticleRenderer_SubMesh)
                return true;
            return false;
        }
        public override void OnDelete()
        {
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted " + BaseObject.Name);

            // Removes this object together with its internally connected objects as one
            // transaction.
            BaseObject.File.DeleteInternalConnectedObjects(BaseObject);

            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        public override void FillProperties()
        {
        }
    }
}
