/*
 * Adds a new folder object, named with the next free "Folder_" number, either under a particle
 * effect's OnSpawn root or directly into a given object's ChildList. Both overloads open a global
 * "NewFolder" transaction first and end it last. Creating the object, linking it and updating the
 * list therefore all happen inside that one transaction.
 */
using HHTools.Utils;
using System.Windows;

namespace HHTools.Editors
{
    public class CreateFolderAction
    {
        public static void Execute(ParticleEffect ps)
        {
            // A null effect returns before any transaction is opened, so there is nothing to end.
            if (ps == null)
            {
                return;
            }

            HHBaseObject pF = ps.BaseObject;
            var file = ps.BaseObject.File;

            // The name is computed first so the transaction label can read "Created " followed by
            // that name.
            string name = Tools.GetNextNumberedObjectName(file, "Folder_");
            file.ActionManager.CreateAndRegisterGlobalTransaction(
                "NewFolder",
                "Created " + name);

            // The folder is created with a null name here and renamed on the line after.
            var child = AsyncBaseObjectResult.WaitingNewBaseObject(
                file,
                "CActionFactoryWithChilds",
                null,
                new System.Windows.Point(0, 0)
            );

            child.Name = name;

            HHBaseObjectField rootField = pF["OnSpawn"];
            HHBaseObjectLink root = null;
            // If OnSpawn has no link or an empty target path, a fresh container is created and
            // linked as the root. Otherwise the existing linked object is reused as the root.
            if (rootField == null || rootField.Value == null || string.IsNullOrEmpty(rootField.Value.TargetPath))
            {
                var rootObject = AsyncBaseObjectResult.WaitingNewBaseObject(
                    file,
                    "CActionFactoryWithChilds",
                    null,
                    new System.Windows.Point(0, 0)
                );
                root = new HHBaseObjectLink(rootObject.FullName);
                pF["OnSpawn"].Value = root;
                rootField = pF["OnSpawn"];
            }
            else
            {
                root = rootField.Value;
            }

            HHBaseObjectField fieldOfChildList = root.BaseObject["ChildList"];
            var list = fieldOfChildList.Value;
            list.Add(new HHBaseObjectLink(child.FullName));
            // After the Add, the list is assigned back through the field's Value setter.
            fieldOfChildList.Value = list;

            // Closes the transaction opened above; every change since then belongs to it.
            file.ActionManager.InvokeEndLastTransaction();
        }

        /// <summary>
        /// Unlike the effect overload, there is no null check here. The name is passed at creation,
        /// and the folder goes straight into pF's own ChildList.
        /// </summary>
        public static void Execute(HHBaseObject pF)
        {
            var file = pF.File;

            string name = Tools.GetNextNumberedObjectName(file, "Folder_");
            file.ActionManager.CreateAndRegisterGlobalTransaction(
                "NewFolder",
                "Created " + name);

            var child = AsyncBaseObjectResult.WaitingNewBaseObject(
                file,
                "CActionFactoryWithChilds",
                name,
                new System.Windows.Point(0, 0)
            );

            HHBaseObjectField fieldOfChildList = pF["ChildList"];
            var list = fieldOfChildList.Value;
            list.Add(new HHBaseObjectLink(child.FullName));
            fieldOfChildList.Value = list;
            file.ActionManager.InvokeEndLastTransaction();
        }
    }
}
