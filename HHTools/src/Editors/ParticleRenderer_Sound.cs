/*
 * Backs the particle editor's tree node for a sound renderer, whose object holds a "Sounds" field
 * of links to sound descriptor objects. The node listens to that field and rebuilds its child
 * nodes, one per live linked descriptor, whenever the field notifies. An updating flag keeps its
 * own edits from setting off a rebuild partway through. New descriptors come from the command,
 * from pasted clipboard content or from dropped content-browser sounds. Each is appended to or
 * inserted into the link array, which is then written back to the field. Creation, paste, drop and
 * reorder edits each run inside a transaction that is opened on the file's action manager before
 * the change and ended after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HHTools.Resources;
using System.Windows;
using HHTools.Utils;

namespace HHTools.Editors
{
    public class ParticleRenderer_Sound : ParticleRenderer
    {
        public DelegateCommand NewRendererSubSoundCommand
        {
            get;
            set;
        }
        public ParticleRenderer_Sound(ParticleEditor b, ParticleNode parent, ParticleDescriptor d, HHBaseObject r)
            : base(b, parent, d, r)
        {
            // The command wraps OnNewSubSound, so executing it adds a new sound descriptor under
            // this renderer.
            NewRendererSubSoundCommand = new DelegateCommand(OnNewSubSound);

            var sounds = BaseObject["Sounds"];
            // From here on, any notification from the Sounds field rebuilds the child nodes;
            // OnDispose removes this same handler.
            sounds.Notifiers += UpdateLayoutSounds;
        }

        public override void OnDispose()
        {
            // The handler is only removed while the object exists and is not destroyed, so the
            // Sounds field is only read from a live object.
            if (BaseObject != null && BaseObject is HHBaseObject && !BaseObject.IsDestroyed)
            {
                var sounds = BaseObject["Sounds"];
                sounds.Notifiers -= UpdateLayoutSounds;
            }
            base.OnDispose();
        }
        public bool UpdateLayoutSounds(object o)
        {

            // Returns false without rebuilding when an update is already in progress, for example
            // while OnDropNode rewrites the link array; otherwise the flag is held across
            // FillProperties so that nested notifications are skipped.
            if (!IsUpdating())
            {
                SetIsUpdating(true);
                this.FillProperties();
                SetIsUpdating(false);
                return true;
            }
            return false;
        }
        public override string NodeName()
        {
            return "Particle renderer sound";
        }
        public static void CreateRenderer_SoundDescriptor(string rendererHandler, HHBaseObject pDesc)
        {
            int index = -1;
            // The transaction opened here is ended only after the scope closes, so creating the
            // object and linking it are grouped in one transaction.
            pDesc.File.ActionManager.CreateAndRegisterGlobalTransaction("NewSoundDescriptor", "Created new " + rendererHandler, null);

            HHBaseObjectFile file = pDesc.File;
            using (var scopedFile = new Scope())
            {
                // Blocks until the file has created a new object of the given handler type.
                HHBaseObject newRenderer = AsyncBaseObjectResult.WaitingNewBaseObject(file, rendererHandler);

                // An index of -1 always takes the append branch in
                // InsertParticleRenderer_SoundDescriptor.
                InsertParticleRenderer_SoundDescriptor(newRenderer, pDesc, index);
            }
            file.ActionManager.InvokeEndLastTransaction();
        }

        public static void InsertParticleRenderer_SoundDescriptor(HHBaseObject newRenderer, HHBaseObject pDesc, int index)
        {
            HHBaseObjectFile file = pDesc.File;

            // An object without a full name is skipped, since the link is built from that name.
            if (!string.IsNullOrEmpty(newRenderer.FullName))
            {

                HHBaseObjectArrayLink renderers = pDesc["Sounds"].Value as HHBaseObjectArrayLink;
                // Out-of-range indexes append: with 3 links, index -1 or 4 adds at the end, while
                // 0 to 3 inserts at that position.
                if (index < 0 || index > renderers.Count)
                {
                    renderers.Add(new HHBaseObjectLink(newRenderer.FullName));
                }
                else
                {
                    renderers.Insert(index, new HHBaseObjectLink(newRenderer.FullName));
                }

                // The changed array is assigned back through the field's Value rather than only
                // being changed in place.
                pDesc["Sounds"].Value = renderers;
            }

        }
        private void OnNewSubSound()
        {
            if (BaseObject != null)
            {

                string lRendererHandler = "CParticleRenderer_Sound_Descriptor";
                CreateRenderer_SoundDescriptor(lRendererHandler, BaseObject);
            }
        }


        public override void FillProperties()
        {
            List<AbstractNode> nodes = new List<AbstractNode>();

            HHBaseObjectField foSoundsArray = BaseObject["Sounds"];


            // Links are read dynamically, and targets that are null or destroyed get no child
            // node, so the tree can show fewer nodes than the array has links.
            foreach (dynamic soundlink in foSoundsArray.Value)
            {
                if (soundlink.BaseObject != null && !soundlink.BaseObject.IsDestroyed)
                {
                    ParticleRenderer_SubSound subDesc = new ParticleRenderer_SubSound(m_Editor, this, soundlink.BaseObject);
                    nodes.Add(subDesc);
                }

            }
            ReplaceChilds(nodes);
        }
        public override void OnPaste(int index)
        {
            using (var scopedFile = new Scope())
            {
                HHBaseObjectFile file = BaseObject.File;
                file.ActionManager.CreateAndRegisterGlobalTransaction("Paste", "Pasted a CParticleRenderer_Sound_Descriptor from clipboard content", null);
                string text = Clipboard.GetText();
                // Merges the clipboard text into this file and returns the objects created by the
                // merge.
                List<HHBaseObject> pasted = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(file, text);
                foreach (HHBaseObject fnew in pasted)
                {
                    // Only sound descriptors that no object references yet are linked. Each match
                    // is inserted at the same index, so with links [X, Y], index 1 and pasted A
                    // then B, the result is [X, B, A, Y].
                    if (fnew.IsTypeOf("CParticleRenderer_Sound_Descriptor") && fnew.ReferencingObjects.Count == 0)
                    {
                        InsertParticleRenderer_SoundDescriptor(fnew, BaseObject, index);
                    }
                }
                file.ActionManager.InvokeEndLastTransaction();
            }
        }

        public override bool IsContentBrowserNodeCompatible(ContentBrowserItem item)
        {
            return item.ResourceTypeID == EResourceType.Sound;
        }
        private bool OnDropSound(ParticleEditor_Treeview treeView, ContentBrowserItem item)
        {
            string virtualPath = item.VirtualPath;

            BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Renderer_DropContentBrowser", "Drop a content browser item into the renderer node");

            // A new descriptor is added through the command before the tree view receives the
            // dropped item's virtual path; the creation transaction opens and closes inside this
            // outer one.
            NewRendererSubSoundCommand.Execute(HHBaseObjectManager.BaseObjectHandlers["CParticleRenderer_Sound_Descriptor"]);
            treeView.AddSoundInSoundRenderer(BaseObject, virtualPath);

            BaseObject.File.ActionManager.InvokeEndLastTransaction();
            return true;
        }

        public override bool DropContentBrowserItem(ContentBrowserItem item, ParticleEditor_Treeview treeView)
        {
            // Only sound items are accepted, matching IsContentBrowserNodeCompatible; any other
            // item returns false.
            if (item.ResourceTypeID == EResourceType.Sound)
            {
                return OnDropSound(treeView, item);
            }
            return false;

        }

        public override bool DetachNode(AbstractNode nodeToDetach)
        {
            HHBaseObject draggedObject = nodeToDetach.BaseObject;
            HHBaseObjectArrayLink links = (BaseObject["Sounds"].Value as HHBaseObjectArrayLink);
            // Every link to the detached object is removed, duplicates included, and a fresh array
            // built from the list is written back; the result is always true.
            links.RemoveAll(l => l.BaseObject == draggedObject);
            BaseObject["Sounds"].Value = new HHBaseObjectArrayLink(links);

            return true;
        }
        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {

            ParticleRenderer_SubSound nodeToAppend = draggedNode as ParticleRenderer_SubSound;

            // Holding the updating flag stops UpdateLayoutSounds from rebuilding children while
            // the link array is rewritten; the flag is cleared on both return paths.
            SetIsUpdating(true);
            using (var scopedFile = new Scope())
            {
                if (nodeToAppend != null)
                {
                    HHBaseObject draggedObject = nodeToAppend.BaseObject;
                    draggedObject.File.ActionManager.CreateAndRegisterGlobalTransaction("RendererSounds_DropNode", "Drop a node into the render Sounds node");

                    // The old parent drops its link first; when that parent is this node, the
                    // array is re-read afterwards and the RemoveAll below finds nothing left to
                    // remove.
                    draggedNode.ParentNode.DetachNode(draggedNode);

                    HHBaseObjectArrayLink links = (BaseObject["Sounds"].Value as HHBaseObjectArrayLink);
                    links.RemoveAll(l => l.BaseObject == draggedObject);

                    // Example: links [A, B, C] with A dragged to index 2 become [B, C] after
                    // removal; 2 is not greater than the count of 2, so A is inserted at the end,
                    // giving [B, C, A].
                    if (index > links.Count)
                    {
                        links.Add(new HHBaseObjectLink(draggedObject.FullName));
                    }
                    else
                    {

                        links.Insert(index, new HHBaseObjectLink(draggedObject.FullName));
                    }
                    BaseObject["Sounds"].Value = new HHBaseObjectArrayLink(links);

                    draggedObject.File.ActionManager.InvokeEndLastTransaction();

                    SetIsUpdating(false);
                    return true;
                }
            }
            SetIsUpdating(false);
            return false;
        }
    }
}
