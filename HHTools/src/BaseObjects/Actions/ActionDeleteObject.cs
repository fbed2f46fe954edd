/*
 * Records the deletion of a base object as an undoable action that can later be redone, undone,
 * saved and replayed from XML. Register builds the action only when the file has an action manager
 * that is ready for a new one. The first ExecuteCore call is skipped because the object is already
 * gone when the action is recorded. UnExecuteCore restores the object through WaitingMergeFiles
 * from the saved ObjectString and keeps it in BaseObject. A later ExecuteCore looks that object up
 * by CachedKey, deletes it again and resets BaseObject to null.
 */
using HHActions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace HHTools.BaseObjects.Actions {
    public class ActionDeleteObject : AbstractAction {
        public const string StaticActionName = "DeleteField";

        private bool IgnoreFirstExecute;
        private string ObjectString;
        private string Name;

        private HHBaseObjectFile File;
        /// <summary>
        /// Null until an undo restores the object; ExecuteCore throws KeyNotFoundException while it
        /// is null.
        /// </summary>
        private HHBaseObject BaseObject;

        protected ActionDeleteObject(HHBaseObjectFile f, string objectS, string name) {
            ActionName = StaticActionName;
            ActionDescription = name + " was deleted";
            IgnoreFirstExecute = true;
            Name = name;
            ObjectString = objectS;
            File = f;
        }

        public static void Register(HHBaseObjectFile f, string objectS, string name) {
            if(f.ActionManager != null) {
                if(f.ActionManager.ReadyToRegisterNewAction()) {
                    ActionDeleteObject newAction = new ActionDeleteObject(f, objectS, name);
                    f.ActionManager.RecordAction(newAction);
                }
            }
        }

        protected override void ExecuteCore() {
            if(IgnoreFirstExecute) {
                IgnoreFirstExecute = false;
                return;
            }
            HHActions.ActionManager.BeginDiscardActions();

            if(BaseObject != null) {
                // wait for unlock
                while(!HHBaseObjectManager.BaseObjects.ContainsKey(BaseObject.CachedKey))
                    ThreadDispatcher.ProcessDispatcherPendingTasks();

                // The object is fetched again under CachedKey once the loop above, which keeps
                // processing dispatcher tasks until that key is present, has seen it.
                BaseObject = HHBaseObjectManager.BaseObjects[BaseObject.CachedKey];
                ActionNewObject.NotRegister = true;
                BaseObject.Delete();
                BaseObject = null;
                ActionNewObject.NotRegister = false;
            } else {
                throw new KeyNotFoundException();
            }

            HHActions.ActionManager.EndDiscardActions();
        }

        protected override void UnExecuteCore() {
            HHActions.ActionManager.BeginDiscardActions();
            ActionNewObject.NotRegister = true;

            List<HHBaseObject> ret = AsyncBaseObjectMergeFileResult.WaitingMergeFiles(File, ObjectString);
            // Only the first merged object is kept; with an empty result BaseObject keeps its old
            // value, which is null after a redo.
            if(ret.Count > 0)
                BaseObject = ret[0];

            ActionNewObject.NotRegister = false;

            HHActions.ActionManager.EndDiscardActions();
        }

        public override void ProtectedSerialize() {
            AddXmlAttribute("Type", ActionName);
            AddXmlAttribute("ObjectString", ObjectString);
            // Only the last path segment is saved, and the replay joins it to filePath:
            // "Scene/Foo" is saved as "Foo" and reloads as "Scene/Foo" when filePath is "Scene".
            AddXmlAttribute("Name", Path.GetFileName(Name));
        }

        static public void GetActionFromXmlNodeSpecialized(XmlNode node, string filePath) {
            if(node.Attributes["Type"].Value != StaticActionName) { return; }

            string objectString = node.Attributes["ObjectString"].Value;
            string name = filePath + "/" + node.Attributes["Name"].Value;

            AsyncBaseObjectResult res = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(name, res);

            HHBaseObject obj = res.GetObject();
            obj.Delete();
        }
    }
}
