/*
 * Creates a particle event declaration and gives it the next numbered Event_ name. It then appends
 * a link to it to the descriptor's event list, with all of this between opening and ending one
 * global transaction.
 */
using System.Windows;
using HHTools.Utils;

namespace HHTools.Editors
{
    public class CreateEventAction
    {
        public static void Execute(ParticleDescriptor desc, ParticleNode Parent)
        {
            desc.Parent.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("NewEvent", "Create New Event");

            HHBaseObject newEvent = AsyncBaseObjectResult.WaitingNewBaseObject(desc.Parent.BaseObject.File, ("CParticleEventDeclaration"), null, new Point(0, 0));
            HHBaseObjectArrayLink AllEvents = desc.Events.Value as HHBaseObjectArrayLink;
            // The name is derived from the existing entries of AllEvents before the new event is
            // added to them.
            newEvent["EventName"].Value = Tools.GetNextNumberedPropertyName("Event_", "EventName", AllEvents, 1, 1);
            AllEvents.Add(new HHBaseObjectLink(newEvent.FullName));
            desc.Events.Value = AllEvents;

            desc.Parent.BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }
    }
}
