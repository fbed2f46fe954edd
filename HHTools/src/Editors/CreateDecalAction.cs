/*
 * Adds a new decal spawner object to a base object's child list inside one global transaction. The
 * new object gets the next free DecalLayer_ numbered name in the file.
 */
using System.Windows;
using HHTools.Utils;

namespace HHTools.Editors
{
    public class CreateDecalAction
    {
        public static void Execute(HHBaseObject pF)
        {
            HHBaseObjectFile o = pF.File;
            string name = Tools.GetNextNumberedObjectName(o, "DecalLayer_");
            o.ActionManager.CreateAndRegisterGlobalTransaction("NewDecal", "Created " + name);
            HHBaseObject p = AsyncBaseObjectResult.WaitingNewBaseObject(o, ("CActionFactoryDecalSpawner"), name, new Point(0.0, 0.0));
            HHBaseObjectField ChildList = pF["ChildList"];
            dynamic actionDeclArray = ChildList.Value;
            actionDeclArray.Add(new HHBaseObjectLink(p.FullName));
            // Assigns the modified list back through the field's Value setter rather than relying
            // only on the in-place Add.
            ChildList.Value = actionDeclArray;
            o.ActionManager.InvokeEndLastTransaction();
        }
    }
}
