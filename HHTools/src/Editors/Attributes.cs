/*
 * Shows a particle effect's sampler list as a tree folder and keeps that tree in step with the
 * list. The constructor hooks UpdateLayout onto the "SamplerList" field. Each later write to that
 * field runs FillProperties, which rebuilds one child node per linked sampler. Paste,
 * drag-and-drop, detach and content-browser drops edit the link list and then write it back to the
 * field, and that write is what refreshes the tree. OnDropNode raises the updating flag for the
 * whole move, so UpdateLayout skips the rebuild while it runs. OnDispose must be called to remove
 * the notifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using HHTools.Editors;
using HHTools.Resources;
using HHTools.Utils;
using System.IO;
using System.Windows;
using System.Diagnostics;

namespace HHTools.Editors
{
    // we need to declare a ParticleNode because SearchNode() in ParticleEffect.cs would fail when SearchNode() try to down cast ParticleNode into ParticleEffect if we inherits from AbstractNode
    public class Attributes : ParticleNode
    {
        public static string PasteName = "Sampler";
        /// <summary>
        /// The owning effect. Its base object, not this node's, is passed when creating a sampler
        /// and when generating sampler names.
        /// </summary>
        public ParticleEffect ParticleEffect;

        /// <summary>
        /// The base object handed to the base class is the effect's AttributeList, so every
        /// BaseObject["SamplerList"] access below reads that object. Registering UpdateLayout here
        /// means each write to the list redraws the children until OnDispose removes it.
        /// </summary>
        public Attributes(ParticleEditor b, ParticleEffect ps)
            : base(b, ps, ps.AttributeList)
        {
            ParticleEffect = ps;
            NewSamplerCommand = new DelegateCommand<HHBaseObjectHandler>(OnNewSampler);

            HHBaseObjectField samplerListField = BaseObject["SamplerList"];
            samplerListField.Notifiers += UpdateLayout;
        }

        #region Context menu

        protected override Brush GetDefaultBackgroundColor()
        {
            return (Brush)new BrushConverter().ConvertFromString("#FFD23FFF");
        }

        public HHBaseObjectField Samplers { get { return BaseObject["SamplerList"]; } }

        /// <summary>
        /// The folder has no editor panel of its own, so returning null means nothing is shown for
        /// it.
        /// </summary>
        public override UserControl RefreshEditor()
        {
            return null;
        }

        public DelegateCommand<HHBaseObjectHandler> NewSamplerCommand { get; set; }
       
        /// <summary>
        /// Creation goes through CreateSamplerAction with the effect's base object and the list
        /// field. The new sampler reaches the tree through the field notifier, not from here.
        /// </summary>
        private void OnNewSampler(HHBaseObjectHandler handler)
        {
            CreateSamplerAction.Execute(ParticleEffect.BaseObject, BaseObject["SamplerList"], handler);
        }
        #endregion

        public override void OnDispose() //call this manually
        {
            HHBaseObjectField attibutesField = BaseObject["SamplerList"];
            // Without this removal the field would keep a reference to this node and keep calling
            // FillProperties after disposal.
            attibutesField.Notifiers -= UpdateLayout;
            base.OnDispose();
        }

        public override void GoToWiki()
        {
            Process.Start(new ProcessStartInfo("http://wiki.effects-docs.example/index.php/Particle_samplers") { UseShellExecute = true });
        }

        /// <summary>
        /// only work on Minify(delegate function on field change).
        /// </summary>
        public bool UpdateLayout(object o)
        {
            // Guards against re-entry. If the flag is already set, for example during OnDropNode,
            // nothing is rebuilt and false is returned.
            if (!IsUpdating())
            {
                SetIsUpdating(true);
                FillProperties();
                SetIsUpdating(false);
                return true;
            }
            return false;
        }
        
        public override void FillProperties()
        {
            HHBaseObjectField field = BaseObject["SamplerList"];
            // Read as dynamic so each entry's BaseObject can be reached without a cast. Entries
            // whose link resolves to null are skipped, so an empty list yields no children.
            dynamic b = field.Value;
            List<AbstractNode> NewNodes = new List<AbstractNode>();

            // Get all the attributes
            foreach (var sBase in b)
            {
                HHBaseObject link = sBase.BaseObject;
                ParticleSampler nd;

                if (link != null)
                {
                    // Chooses the node subclass from the sampler's handler name. For example,
                    // "CParticleSamplerTexture" yields a ParticleSamplerImage, and any name not
                    // listed falls back to a plain ParticleSampler.
                    if (link.HandlerName == "CParticleSamplerCurve")
                        nd = new ParticleSamplerCurve(m_Editor, this, field, link);
                    else if (link.HandlerName == "CParticleSamplerDoubleCurve")
                        nd = new ParticleSamplerDoubleCurve(m_Editor, this, field, link);
                    else if (link.HandlerName == "CParticleSamplerTexture")
                        nd = new ParticleSamplerImage(m_Editor, this, field, link);
                    else if (link.HandlerName == "CParticleSamplerShape")
                        nd = new ParticleSamplerShape(m_Editor, this, field, link);
                    else if (link.HandlerName == "CParticleSamplerProceduralTurbulence")
                        nd = new ParticleSamplerTurbulence(m_Editor, this, field, link);
                    else if (link.HandlerName == "CParticleSamplerAnimTrack")
                        nd = new ParticleSamplerAnimTrack(m_Editor, this, field, link);
                    else if (link.HandlerName == "CParticleSamplerSpectrum")
                        nd = new ParticleSamplerSpectrum(m_Editor, this, field, link);
                    else
                        nd = new ParticleSampler(m_Editor, this, field, link);

                    // Each child is filled before the swap, so the tree never shows a half-built
                    // node.
                    nd.FillProperties();
                    NewNodes.Add(nd);
                }
            }
            
            // The whole child set is replaced at once, so the tree order matches the list order.
            ReplaceChilds(NewNodes);
        }

        public override List<PropertyItem> GetProperties()
        {
            //attributes have no value

            return new List<PropertyItem>();
        }

        #region Inherited from Node
        public string FolderIcon
        {
            get { if (IsExpanded) return "FolderOpen"; else return "FolderClosed"; }
        }

        public string CycleFolderTypeString
        {
            get;
            set;
        }

        /// <summary>
        /// The folder can neither be dropped into another node nor reordered among siblings. Both
        /// checks refuse every target.
        /// </summary>
        public override bool IsTargetNodeCompatibleParent(AbstractNode nd)
        {
            return false;
        }

        public override bool IsTargetNodeCompatibleSibling(AbstractNode nd)
        {
            return false;
        }
        #endregion

        public override bool DetachNode(AbstractNode nodeToDetach)
        {
            HHBaseObject draggedObject = nodeToDetach.BaseObject;
            var list = BaseObject["SamplerList"].Value as HHBaseObjectArrayLink;

            // Removes every link to the dragged object, not just the first one.
            list.RemoveAll(l => l.BaseObject == draggedObject);

            // we need to set the value to process events which sets the IsDirty flag
            BaseObject["SamplerList"].Value = list;

            return true;
        }

        public void InsertParticleSampler(HHBaseObject newSampler, int index) 
        {
            var list = BaseObject["SamplerList"].Value as HHBaseObjectArrayLink;

            // An index outside 0..Count appends instead. For example, with 3 samplers and index 5,
            // the link is added at position 3 and index becomes 3, so the renaming below finds the
            // new entry.
            if (index > list.Count || index < 0)
            {
                index = list.Count;
                list.Add(new HHBaseObjectLink(newSampler.FullName));
            }
            else
                list.Insert(index, new HHBaseObjectLink(newSampler.FullName));

            // The pasted name is replaced with one generated from the effect, the current list and
            // the sampler's handler name.
            list[index].BaseObject["SamplerName"].Value = ParticleDescriptor.GenerateNewSamplerName(ParticleEffect.BaseObject, BaseObject["SamplerList"], newSampler.HandlerName);

            // Writing through the field setter fires the notifiers, which rebuilds the children
            // through UpdateLayout.
            BaseObject["SamplerList"].Value = new HHBaseObjectArrayLink(list);
        }

        public override void OnPaste(int index)
        {
            using (new Scope())
            {
                HHBaseObjectFile file = BaseObject.File;

                // The merge and every insertion fall inside one named transaction, closed after
                // the loop.
                file.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Paste Node");
                string jsonString = Clipboard.GetText();
                List<HHBaseObject> newObjects = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(file, jsonString);
                foreach (var newObject in newObjects) 
                {
                    // Only sampler objects that no other object references are added to the list.
                    // All of them use the same index, so pasting A then B at index 1 leaves B at 1
                    // and A at 2.
                    if (newObject.IsTypeOf("CParticleSampler") && newObject.ReferencingObjects.Count == 0)
                    {
                        // put the newly created sampelr in the "SamplerList" field of the particle effect
                        InsertParticleSampler(newObject, index);
                    }
                }
                file.ActionManager.InvokeEndLastTransaction();
            }
        }

        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {
            ParticleSampler ps = draggedNode as ParticleSampler;
            // Raised before any list edit, so the field writes in this method do not trigger a
            // rebuild while the move is still in progress.
            SetIsUpdating(true);
            using (Scope scope = new Scope())
            {
                if (ps != null)
                {
                    HHBaseObject hObject = ps.BaseObject;
                    BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Drop", "Drop " + draggedNode.Name);

                    // the order of the childs in the editor is directly linked to the order of the items in the SamplerList HHBaseObjectArrayLink
                    if (draggedNode.ParentNode != this)
                        draggedNode.ParentNode.DetachNode(draggedNode);

                    var list = BaseObject["SamplerList"].Value as HHBaseObjectArrayLink;

                    // When moving within this folder, the old link is removed first so the sampler
                    // appears only once. For example, [A,B,C] with A dropped at index 3 becomes
                    // [B,C] and then, since 3 > 2, [B,C,A].
                    if (draggedNode.ParentNode == this)
                        list.RemoveAll(l => l.BaseObject == draggedNode.BaseObject);
                    
                    if (index > list.Count)
                        list.Add(new HHBaseObjectLink(hObject.FullName));
                    else
                        list.Insert(index, new HHBaseObjectLink(hObject.FullName));


                    BaseObject["SamplerList"].Value = new HHBaseObjectArrayLink(list);
                    BaseObject.File.ActionManager.InvokeEndLastTransaction();

                    SetIsUpdating(false);

                    return true;
                }
            }
            // Reached only when the dragged node is not a sampler. The flag is cleared and the
            // drop is refused.
            SetIsUpdating(false);
            return false;
        }

        //method to get the name of the underlying object
        public override string NodeName()
        {
            return BaseObject.Name;
        }

        #region content browser override

        public override bool IsContentBrowserNodeCompatible(ContentBrowserItem item)
        {
            // Only meshes, textures and animations can be dropped on the folder.
            // DropContentBrowserItem hands each of these to the matching ParticleSamplersList
            // helper along with the sampler list field.
            return
                item.ResourceTypeID == EResourceType.Mesh ||
                item.ResourceTypeID == EResourceType.Texture ||
                item.ResourceTypeID == EResourceType.Animation;
        }

        public override bool DropContentBrowserItem(ContentBrowserItem item, ParticleEditor_Treeview treeView)
        {
            if (item.ResourceTypeID == EResourceType.Mesh)
                return ParticleSamplersList.OnDropMesh(treeView, item, Samplers);
            else if (item.ResourceTypeID == EResourceType.Texture)
                return ParticleSamplersList.OnDropTexture(treeView, item, Samplers);
            else if (item.ResourceTypeID == EResourceType.Animation)
                return ParticleSamplersList.OnDropAnimation(treeView, item, Samplers);

            // Any other resource type is refused.
            return false;
        }

        #endregion
    }
}
