/*
 * Records the creation of a base object as an undoable action. The constructor copies the handler
 * name, file, position and name, so the action does not hold the object itself. Redo rebuilds the
 * object through File.AsyncNewObject, and undo finds it by File.Path + "/" + Name and deletes it.
 * The first ExecuteCore call is skipped because the object already exists when the action is
 * recorded. NotRegister is a static flag that is set while these actions create or delete objects,
 * and ActionDeleteObject sets it too.
 */
using HHActions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace HHTools.BaseObjects.Actions {
    public class ActionNewObject : AbstractAction {
        public const string StaticActionName = "NewObject";

        private string HandlerName;
        private bool IgnoreFirstExecute;
        private Point Position;

        private HHBaseObjectFile File;
        private string Name;

        public static bool NotRegister;

        protected ActionNewObject(HHBaseObject newBlock) {
            ActionName = StaticActionName;
            ActionDescription = "Created object : " + newBlock.Name;
            IgnoreFirstExecute = true;
            HandlerName = newBlock.HandlerName;
            File = newBlock.File;
            this.Position = newBlock.Position;
            Name = newBlock.Name;
        }

        public static void Register(HHBaseObject newBlock) {
            if(newBlock.File.ActionManager != null) {
                if(newBlock.File.ActionManager.ReadyToRegisterNewAction()) {
                    ActionNewObject newAction = new ActionNewObject(newBlock);
                    newBlock.File.ActionManager.RecordAction(newAction);
                }
            }
        }

        protected override void ExecuteCore() {
            if(IgnoreFirstExecute) {
                IgnoreFirstExecute = false;
                return;
            }
            HHActions.ActionManager.BeginDiscardActions();

            // An unknown handler name throws KeyNotFoundException instead of creating nothing.
            if(HHBaseObjectManager.BaseObjectHandlers.ContainsKey(HandlerName)) {       // if this kind of object exists
                NotRegister = true;
                AsyncBaseObjectResult res = new AsyncBaseObjectResult();
                File.AsyncNewObject(File, HandlerName, Name, Position, res);
                NotRegister = false;
            } else {
                throw new KeyNotFoundException();
            }

            HHActions.ActionManager.EndDiscardActions();
        }

        protected override void UnExecuteCore() {
            NotRegister = true;
            HHActions.ActionManager.BeginDiscardActions();

            // For File.Path "Scene" and Name "Foo" the key is "Scene/Foo". The loop below
            // processes dispatcher tasks until that key is registered, which lets a pending
            // asynchronous creation finish before the delete.
            string name = File.Path + "/" + Name;

            // wait for unlock
            while(!HHBaseObjectManager.BaseObjects.ContainsKey(name))
                ThreadDispatcher.ProcessDispatcherPendingTasks();

            HHBaseObject obj = HHBaseObjectManager.BaseObjects[name];
            obj.Delete();
            NotRegister = false;
            HHActions.ActionManager.EndDiscardActions();
        }

        public override void ProtectedSerialize() {
            AddXmlAttribute("Type", ActionName);
            AddXmlAttribute("Name", System.IO.Path.GetFileName(Name));
            AddXmlAttribute("HandlerName", HandlerName);
            // InvariantCulture gives text such as "1.5,2" whatever the user's locale is, which
            // matches the Point.Parse used in the replay.
            AddXmlAttribute("Position", Position.ToString(CultureInfo.InvariantCulture));
        }

        static public void GetActionFromXmlNodeSpecialized(XmlNode node, HHBaseObjectFile file) {
            if(node.Attributes["Type"].Value != StaticActionName) { return; }

            string name = node.Attributes["Name"].Value;
            string handlerName = node.Attributes["HandlerName"].Value;
            Point position = Point.Parse(node.Attributes["Position"].Value);

            // The saved short name is passed along with the file instead of being joined to a
            // path.
            AsyncBaseObjectResult.WaitingNewBaseObject(file, handlerName, name, position);
        }
    }
}
