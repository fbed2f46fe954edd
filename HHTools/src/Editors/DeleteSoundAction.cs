/*
 * Deletes a sound layer inside one "Delete" transaction: removes its node from the parent's
 * children, deletes its object with the internally connected objects, then ends the transaction.
 */
using System.Collections.Generic;

using HHActions;

namespace HHTools.Editors
{
    public class DeleteSoundAction
    {
        public static void Execute(SoundLayer l)
        {
            l.BaseObject.File.ActionManager.CreateAndRegisterGlobalTransaction("Delete", "Deleted " + l.BaseObject.Name, null);
      
            HHBaseObject o = l.BaseObject;

            l.ParentNode.Childs.Remove(l);
            o.File.DeleteInternalConnectedObjects(o);
            l.BaseObject.File.ActionManager.InvokeEndLastTransaction();
        }
    }
}
