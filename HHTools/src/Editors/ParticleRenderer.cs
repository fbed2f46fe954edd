/*
 * Represents one renderer object of a particle descriptor as a draggable node in the particle
 * editor tree. While the node lives, it listens to the descriptor's "Renderer" field and re-runs
 * FillProperties when that field notifies. Disposing the node removes that listener. Mesh and
 * sound renderers get one child node per live linked sub-object, and billboard and ribbon
 * renderers show an atlas viewer as their editor. Deleting the node runs inside one global
 * transaction that may collapse a renderer list to its last surviving entry.
 */
using System;
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using System.Dynamic;
using System.Windows;
using System.Windows.Media;

namespace HHTools.Editors
{
    public class ParticleRenderer : ParticleNode
    {
        public ParticleDescriptor m_Descriptor;

        public AtlasViewer m_AtlasViewer;

        protected override Brush GetDefaultBackgroundColor()
        {
            return (Brush)new BrushConverter().ConvertFromString("#FFb200cd");
        }

        public ParticleRenderer(ParticleEditor b, ParticleNode parent, ParticleDescriptor d, HHBaseObject r)
            :base(b, parent, r)
        {
            IsDraggable = true;
            m_Descriptor = d;

            // The subscription is made only when a descriptor object exists, and OnDispose tests
            // the same condition so that it unsubscribes exactly what was subscribed.
            if (m_Descriptor.Descriptor != null)
            {
                HHBaseObjectField renderer = m_Descriptor.Descriptor["Renderer"];
                renderer.Notifiers += UpdateLayout;
            }

            OverrideMinification = true;
        }

        public override void OnDispose()
        {
            if (m_Descriptor.Descriptor != null)
            {
                HHBaseObjectField renderer = m_Descriptor.Descriptor["Renderer"];
                renderer.Notifiers -= UpdateLayout;
            }

            base.OnDispose();
        }

        /// <summary>
        /// The updating flag blocks re-entry. A notification that arrives while FillProperties is
        /// running returns false and adds no children, and only the outer call returns true.
        /// </summary>
        public bool UpdateLayout(object o)
        {
            if (IsUpdating() == false)
            {
                SetIsUpdating(true);

                FillProperties();

                SetIsUpdating(false);

                return true;
            }

            return false;
        }

        public override string NodeName()
        {
            return "Particle renderer";
        }

        public override void OnDelete()
        {
            // The transaction opened here groups the deletion of connected objects with any link
            // changes below, and it is closed at the end of the method.
            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted " + BaseObject, null);
            BaseObject.File.DeleteInternalConnectedObjects(BaseObject);
            
            if (m_Descriptor.Renderer != null && m_Descriptor.Descriptor != null)
            {

                // If the linked renderer is already gone, the descriptor's field is reset to an
                // empty link.
                if (m_Descriptor.Renderer.IsDestroyed || m_Descriptor.Renderer.IsDestroying)
                {
                    m_Descriptor.Descriptor["Renderer"].Value = new HHBaseObjectLink();
                }
                else if (m_Descriptor.Renderer.HandlerName == "CParticleRenderer_List")
                {
                    HHBaseObject newObject = null;
                    uint countRendererNotDeleted = 0;

                    // This loop counts the list entries whose object is still alive and keeps the
                    // last one found. For example, if a list has three entries and two of them are
                    // destroyed, the count is 1 and newObject is the survivor.
                    foreach (dynamic o in m_Descriptor.Renderer["Renderers"].Value)
                    {
                        if (o.BaseObject != null && o.BaseObject.IsDestroyed == false)
                        {
                            newObject = o.BaseObject;
                            countRendererNotDeleted++;
                        }
                    }

                    // With one survivor, the descriptor links straight to it. With none, the link
                    // is emptied. In both cases the list object itself is deleted. With two or
                    // more survivors, the list is left as it is.
                    if (countRendererNotDeleted <= 1)
                    {
                        HHBaseObject old = m_Descriptor.Renderer;
                        HHBaseObjectField field = m_Descriptor.Descriptor["Renderer"];

                        if (newObject != null)
                            field.Value = new HHBaseObjectLink(newObject.FullName);
                        else
                            field.Value = new HHBaseObjectLink();

                        old.Delete();
                    }
                }
            }

             BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        /// <summary>
        /// Children are appended to Childs, which is not cleared first. Each sub-mesh receives
        /// Childs.Count as its index, so the first mesh gets 0 only if the node had no children
        /// yet. The editor is marked dirty for every handler type.
        /// </summary>
        public override void FillProperties()
        {
            if (BaseObject.HandlerName == "CParticleRenderer_Mesh")
            {
                HHBaseObjectField meshes = BaseObject["Meshes"];

                foreach (dynamic o in meshes.Value)
                {
                    if (o.BaseObject != null && o.BaseObject.IsDestroyed == false)
                    {
                        ParticleRenderer_SubMesh m = new ParticleRenderer_SubMesh(m_Editor, this, o.BaseObject, Childs.Count);
                        Childs.Add(m);
                    }
                }
            }
            else if (BaseObject.HandlerName == "CParticleRenderer_Sound")
            {
                HHBaseObjectField sounds = BaseObject["Sounds"];

                foreach (dynamic o in sounds.Value)
                {
                    if (o.BaseObject != null && o.BaseObject.IsDestroyed == false)
                    {
                        ParticleRenderer_SubSound s = new ParticleRenderer_SubSound(m_Editor, this, o.BaseObject);
                        Childs.Add(s);
                    }
                }
            }

            m_ComEditor.IsDirty = true;
        }

        public override System.Windows.Controls.UserControl RefreshEditor()
        {
            // The atlas viewer is created lazily and only once, and only for billboard and ribbon
            // handlers. Other handler types return null. It takes the parent node's editor.
            if (m_AtlasViewer == null)
            {
                if (BaseObject.HandlerName == "CParticleRenderer_Billboard" || BaseObject.HandlerName == "CParticleRenderer_Ribbon")
                {
                    m_AtlasViewer = AtlasViewer.CreateAtlasViewer(BaseObject.FullName, (ParentNode as ParticleNode).m_Editor);
                }
            }

            return m_AtlasViewer;
        }

        /// <summary>
        /// A renderer node may be dropped only under a renderer list node.
        /// </summary>
        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            if (nd is ParticleRenderersList)
                return true;

            return false;
        }

        /// <summary>
        /// A renderer node may be placed only next to another renderer node.
        /// </summary>
        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            if (nd is ParticleRenderer)
                return true;

            return false;
        }
    }
}
