/*
 * Records a change to one field of a base object as an undoable action. Both values are kept as
 * strings made by Convert.ToString and are turned back into field values by GetValueFromString
 * each time the action is redone, undone or replayed. Redo and undo wait until the object's full
 * name is registered and raise the file manager's NbCurrentAction counter for the update. They
 * then set Value, call QuickUpdate with the opposite value and copy Value into _ActionValue. The
 * first ExecuteCore call is skipped because the field already holds the new value when the action
 * is recorded.
 */
using HHActions;
using System;
using System.Xml;

namespace HHTools.BaseObjects.Actions {
    public class ActionSetField : AbstractAction {
        public const string StaticActionName = "SetField";

        /// <summary>
        /// String forms of the values; a null value becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        private string PreviousValue;
        private string NextValue;
        private string FieldName;
        private string BaseObjectName;

        private HHBaseObjectFile File;

        private bool IgnoreFirstExecute;

        protected ActionSetField(HHBaseObjectFile file, string baseObjectName, string fieldName,object previousValue, object nextValue) {
            File = file;
            ActionName = StaticActionName;
            ActionDescription = "Set field " + fieldName + " : " + nextValue + ", oldValue = " + previousValue;
            BaseObjectName = baseObjectName;
            FieldName = fieldName;
            PreviousValue = Convert.ToString(previousValue);
            NextValue = Convert.ToString(nextValue);
            IgnoreFirstExecute = true;
        }

        public static void Register(HHBaseObjectField field) {
            // LastActionValue is compared with the current "Value" entry. Equal values record
            // nothing, and unequal ones go to the three-argument overload, which is chosen at run
            // time because both values are dynamic.
            dynamic prev = field.LastActionValue;
            dynamic next = field["Value"];
            if(!HHBaseObjectField.IsValueEquals(prev,next))
                ActionSetField.Register(field, prev, next);
        }


        public static void Register(HHBaseObjectField field, Object previousValue, Object nextValue) {
            if(field.ParentObject.File.ActionManager != null) {
                if(field.ParentObject.File.ActionManager.ReadyToRegisterNewAction()) {

                    // Link values are recorded even when they are equal; values of other types are
                    // recorded only when they differ.
                    if(!HHBaseObjectField.IsValueEquals(previousValue, nextValue) || previousValue.GetType() == typeof(HHBaseObjectLink)) {
                        ActionSetField action = new ActionSetField(field.ParentObject.File, field.ParentObject.Name, field.Name, previousValue, nextValue);
                        if(field.ParentObject.File.ActionManager.RecordAction(action)) {
                            previousValue.ToString(); nextValue.ToString();
                        }
                    }
                }
            }
        }

        protected override void ExecuteCore() {
            if(IgnoreFirstExecute) {
                IgnoreFirstExecute = false;
                return;
            }
            HHActions.ActionManager.BeginDiscardActions();

            string name = this.File.Path + "/" + BaseObjectName;

            // The loop keeps processing dispatcher tasks until the object is registered, so a
            // pending creation or rename can finish first.
            while(!HHBaseObjectManager.BaseObjects.ContainsKey(name)) {
                ThreadDispatcher.ProcessDispatcherPendingTasks();
            }
            HHBaseObject baseObject = HHBaseObjectManager.BaseObjects[name];
            // NbCurrentAction is raised only for the field update below and is lowered right after
            // it.
            baseObject.File.ActionManager.NbCurrentAction++;

            HHBaseObjectField field = baseObject[FieldName];
            // Example: for a change from "1" to "2", redo sets Value to 2 and calls
            // QuickUpdate(1), while undo sets Value to 1 and calls QuickUpdate(2).
            field.Value = field.GetValueFromString(NextValue);
            field.QuickUpdate(field.GetValueFromString(PreviousValue));
            // _ActionValue is set last so that it matches the value just applied.
            field._ActionValue = field.Value;

            baseObject.File.ActionManager.NbCurrentAction--;
            HHActions.ActionManager.EndDiscardActions();
        }

        protected override void UnExecuteCore() {
            HHActions.ActionManager.BeginDiscardActions();

            string name = this.File.Path + "/" + BaseObjectName;

            while(!HHBaseObjectManager.BaseObjects.ContainsKey(name)) {
                ThreadDispatcher.ProcessDispatcherPendingTasks();
            }
            HHBaseObject baseObject = HHBaseObjectManager.BaseObjects[name];
            if(baseObject != null) {
                baseObject.File.ActionManager.NbCurrentAction++;
                HHBaseObjectField field = baseObject[FieldName];
                // Mirrors ExecuteCore with PreviousValue and NextValue swapped.
                field.Value = field.GetValueFromString(PreviousValue);
                field.QuickUpdate(field.GetValueFromString(NextValue));
                field._ActionValue = field.Value;
                baseObject.File.ActionManager.NbCurrentAction--;
            }
            
            HHActions.ActionManager.EndDiscardActions();
        }
        public override void ProtectedSerialize() {
            AddXmlAttribute("Type", ActionName);
            AddXmlAttribute("BaseObjectName", BaseObjectName);
            AddXmlAttribute("FieldName", FieldName);
            // The link branches parse the stored strings back into link objects and write their
            // ShortPath relative to File.Path; other values are written through GetStringValue.
            if(PreviousValue.GetType() == typeof(HHBaseObjectLink)) {
                Object previous = HHBaseObjectField.GetValueFromString(PreviousValue, typeof(HHBaseObjectLink));
                Object next = HHBaseObjectField.GetValueFromString(NextValue, typeof(HHBaseObjectLink));
                AddXmlAttribute("PreviousValue", (previous as HHBaseObjectLink).ShortPath(File.Path));
                AddXmlAttribute("NextValue", (next as HHBaseObjectLink).ShortPath(File.Path));
            } else if(PreviousValue.GetType() == typeof(HHBaseObjectArrayLink)) {
                Object previous = HHBaseObjectField.GetValueFromString(PreviousValue, typeof(HHBaseObjectArrayLink));
                Object next = HHBaseObjectField.GetValueFromString(NextValue, typeof(HHBaseObjectArrayLink));
                AddXmlAttribute("PreviousValue", (previous as HHBaseObjectLink).ShortPath(File.Path));
                AddXmlAttribute("NextValue", (next as HHBaseObjectLink).ShortPath(File.Path));
                AddXmlAttribute("PreviousValue", (previous as HHBaseObjectArrayLink).ShortPath(File.Path));
                AddXmlAttribute("NextValue", (next as HHBaseObjectArrayLink).ShortPath(File.Path));
            } else {
                AddXmlAttribute("PreviousValue", HHBaseObjectField.GetStringValue(PreviousValue));
                AddXmlAttribute("NextValue", HHBaseObjectField.GetStringValue(NextValue));
            }
        }

        static public void GetActionFromXmlNodeSpecialized(XmlNode node, string filePath) {
            if(node.Attributes["Type"].Value != StaticActionName) { return; }

            // The saved object name is joined to filePath, so "Foo" with filePath "Scene" gives
            // "Scene/Foo".
            string name = filePath + "/" + node.Attributes["BaseObjectName"].Value;
            string fieldName = node.Attributes["FieldName"].Value;

            
            AsyncBaseObjectResult res = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(name, res);
            HHBaseObject obj = res.GetObject();
            // A missing object or field ends the replay without an error.
            if(obj == null) { return; }
            HHBaseObjectField field = obj[fieldName];
            if(field == null) { return; }

            object previousValue = field.GetValueFromString(node.Attributes["PreviousValue"].Value);
            object nextValue = field.GetValueFromString(node.Attributes["NextValue"].Value);

            // Applied in the same order as in ExecuteCore, but with no wait loop and no change to
            // NbCurrentAction.
            field.Value = nextValue;
            field.QuickUpdate(previousValue);
            field._ActionValue = field.Value;
        }
    }
}
