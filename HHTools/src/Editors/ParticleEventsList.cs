/*
 * Tree node that lists the events of one particle descriptor and handles additions to it. New
 * events come from its command, from a particle effect dropped from the content browser, or from a
 * node dragged out of a layer group. The last two go through AddNewEvent, which edits the newest
 * event inside one named transaction. ContainsObject lets the tree match either the descriptor
 * itself or any object an event links to.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using HHTools;
using HHTools.Resources;
using HHTools.Utils;
using Process = System.Diagnostics.Process;

namespace HHTools.Editors
{
    public class ParticleEventsList : ParticleNode
    {
        public DelegateCommand NewEventCommand { get; set; }

        /// <summary>
        /// A new brush is parsed from the colour string on every call.
        /// </summary>
        protected override Brush GetDefaultBackgroundColor()
        {
            return new BrushConverter().ConvertFromString("#FF3498ff") as Brush;
        }

        public ParticleEventsList(ParticleEditor b, ParticleNode parent, ParticleDescriptor desc)
            :base(b, parent, desc.Descriptor)
        {
            Descriptor = desc;
            NewEventCommand = new DelegateCommand(OnNewEvent);
        }

        public ParticleDescriptor Descriptor { get; set; }

        public override string NodeType()
        {
            return "CParticleEvent";
        }

        public override string NodeName()
        {
            return "Events";
        }

        /// <summary>
        /// Left without a body; this node's panel comes from RefreshProperties instead.
        /// </summary>
        public override void FillProperties()
        {
        }

        private void OnNewEvent()
        {
            // The transaction is registered before CreateEventAction runs and ended after it, so
            // the whole creation is grouped as one action.
            Descriptor.Descriptor.File.ActionManager.CreateAndRegisterGlobalTransaction("NewEvent", "Added event " + Descriptor.Descriptor.Name, null);

            CreateEventAction.Execute(Descriptor, this);

            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        public override void GoToWiki()
        {
            Process.Start(new System.Diagnostics.ProcessStartInfo("http://wiki.example/index.php/Particle_events") { UseShellExecute = true });
        }

        public override System.Windows.Controls.Panel RefreshProperties()
        {
            return new ParticleEditor_Event(this, m_Editor, BaseObject);
        }

        public override bool ContainsObject(HHBaseObject o)
        {
            if (BaseObject == o)
            {
                return true;
            }

            if (Descriptor != null && Descriptor.Events != null)
            {
                // Events is read as an array of links, and the target object of each link counts
                // as part of this node.
                HHBaseObjectArrayLink lks = Descriptor.Events.Value as HHBaseObjectArrayLink;
                foreach (var lk in lks)
                {
                    if (o == lk.BaseObject)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void AddNewEvent(string resourcePath)
        {
            HHBaseObjectFile file = BaseObject.File;
            file.ActionManager.CreateAndRegisterGlobalTransaction("Event_DropContentBrowser", "Drop a content browser item into the event node", null);

            HHBaseObjectArrayLink evtArray = Descriptor.Events.Value as HHBaseObjectArrayLink;
            // Sets EventAction on the last element, so the event to edit must already be at the
            // end of the array. The link points to "Spawner" under the given path: "fx/fire" gives
            // "fx/fire/Spawner".
            var newEvt = evtArray.Last();
            newEvt.BaseObject["EventAction"].Value = new HHBaseObjectLink(resourcePath + "/Spawner");

            BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }

        public override bool IsContentBrowserNodeCompatible(ContentBrowserItem item)
        {
            return item.ResourceTypeID == EResourceType.ParticleEffect;
        }

        public override bool DropContentBrowserItem(ContentBrowserItem item, ParticleEditor_Treeview treeView)
        {
            // Only particle effect items are accepted; after adding, the tree clears its selection
            // and selects this node.
            if (item.ResourceTypeID == EResourceType.ParticleEffect)
            {
                AddNewEvent(item.VirtualPath);
                treeView.ClearAndSelectNode(this);
                return true;
            }
            return false;
        }

        public override bool OnDropNode(AbstractNode draggedNode, int index)
        {
            if (Descriptor.Descriptor == null)
            {
                return false;
            }

            // The parent's exact type must be LayerGroups, so a subclass is refused; the index
            // argument is not used.
            if (draggedNode.ParentNode.GetType() != (typeof(LayerGroups)))
            {
                return false;
            }

            // The path is the file path plus the node name, so file "a" and node "b" give an
            // EventAction link to "a/b/Spawner".
            AddNewEvent(draggedNode.BaseObject.File.Path + "/" + draggedNode.Name);

            return true;
        }
    }
}
