/*
 * Records a move of a base object as an undoable action that stores the old and new positions.
 * Unlike the other actions here, redo and undo neither wait for the object nor open a discard
 * span. They look the object up once by File.Path + "/" + Name and throw KeyNotFoundException if
 * it is absent. The first ExecuteCore call is skipped because the object has already moved when
 * the action is recorded.
 */
using HHActions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace HHTools.BaseObjects.Actions {
    public class ActionSetBaseObjectPosition : AbstractAction {
        public const string StaticActionName = "SetBaseObjectPosition";

        private bool IgnoreFirstExecute;

        private Point OldPos;
        private Point NewPos;

        private HHBaseObjectFile File;
        /// <summary>
        /// Kept as the object gave it, and joined to File.Path to form the lookup key.
        /// </summary>
        string Name;

        protected ActionSetBaseObjectPosition(HHBaseObject baseObject, Point oldPos, Point newPos) {
            ActionName = StaticActionName;
            ActionDescription = "Changed position of " + baseObject.Name + " : " + newPos;
            IgnoreFirstExecute = true;
            File = baseObject.File;
            Name = baseObject.Name;
            OldPos = oldPos;
            NewPos = newPos;
        }

        public static void Register(HHBaseObject baseObject, Point oldPos, Point newPos) {
            if(baseObject.File.ActionManager != null) {
                if(baseObject.File.ActionManager.ReadyToRegisterNewAction()) {
                    ActionSetBaseObjectPosition newAction = new ActionSetBaseObjectPosition(baseObject, oldPos, newPos);
                    baseObject.File.ActionManager.RecordAction(newAction);
                }
            }
        }

        protected override void ExecuteCore() {
            if(IgnoreFirstExecute) {
                IgnoreFirstExecute = false;
                return;
            }
            // For File.Path "Scene" and Name "Foo" the key is "Scene/Foo".
            string name = File.Path + "/" + Name;

            if(HHBaseObjectManager.BaseObjects.ContainsKey(name)) {
                HHBaseObject baseObject = HHBaseObjectManager.BaseObjects[name];
                baseObject.Position = NewPos;
            } else {
                throw new KeyNotFoundException();
            }
        }

        protected override void UnExecuteCore() {
            string name = File.Path + "/" + Name;

            if(HHBaseObjectManager.BaseObjects.ContainsKey(name)) {
                HHBaseObject baseObject = HHBaseObjectManager.BaseObjects[name];
                // Undo writes OldPos through the same Position setter that redo uses.
                baseObject.Position = OldPos;
            } else {
                throw new KeyNotFoundException();
            }
        }

        /// <summary>
        /// The object name and the two positions are written.
        /// </summary>
        public override void ProtectedSerialize() {
            AddXmlAttribute("Type", ActionName);
            // Unlike the rename and delete actions, this action saves the name without
            // Path.GetFileName.
            AddXmlAttribute("Name", Name);
            // The invariant culture makes the text parse back with Point.Parse on any locale.
            AddXmlAttribute("OldPos", OldPos.ToString(CultureInfo.InvariantCulture));
            AddXmlAttribute("NewPos", NewPos.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The object is looked up by filePath and its saved name, then moved to the new position,
        /// which records the move as a user's move would be.
        /// </summary>
        static public void GetActionFromXmlNodeSpecialized(XmlNode node, string filePath) {
            if(node.Attributes["Type"].Value != StaticActionName) { return; }

            XmlAttribute nameAttr = node.Attributes["Name"];
            // A node without a Name attribute is skipped; a missing NewPos attribute still throws
            // at the parse below.
            if(nameAttr == null) { return; }
            string name = filePath + "/" + nameAttr.Value;

            AsyncBaseObjectResult res = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(name, res);
            HHBaseObject obj = res.GetObject();
            if(obj == null) { return; }

            // OldPos is not read back; only the new position is applied.
            Point newPos = Point.Parse(node.Attributes["NewPos"].Value);

            obj.Position = newPos;
        }
    }
}
