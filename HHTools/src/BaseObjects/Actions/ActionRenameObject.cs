/*
 * Records a rename of a base object as an undoable action that holds both full names. Redo waits
 * until the old full name is registered and sets FullName to the new one; undo waits for the new
 * name and sets FullName back. The first ExecuteCore call is skipped because the rename has
 * already happened when the action is recorded. Saving keeps only the last segment of each name,
 * and the replay joins both to the given file path.
 */
using HHActions;
using System;
using System.Xml;

namespace HHTools.BaseObjects.Actions {
    public class ActionRenameObject : AbstractAction {
        public const string StaticActionName = "RenameObject";

        private bool IgnoreFirstExecute;

        private string PreviousBaseObjectFullName;
        private string NextBaseObjectFullName;

        private HHBaseObjectFile File;

        protected ActionRenameObject(HHBaseObjectFile f, string previousFullName, string fullName) {
            ActionName = StaticActionName;
            ActionDescription = previousFullName + " renamed : " + fullName;
            IgnoreFirstExecute = true;
            PreviousBaseObjectFullName = previousFullName;
            NextBaseObjectFullName = fullName;
            File = f;
        }

        public static void Register(HHBaseObjectFile f, string previousFullName, string fullName) {
            if(f.ActionManager != null) {
                if(f.ActionManager.ReadyToRegisterNewAction()) {
                    ActionRenameObject newAction = new ActionRenameObject(f, previousFullName, fullName);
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

            // wait for unlock
            while(!HHBaseObjectManager.BaseObjects.ContainsKey(PreviousBaseObjectFullName))
                ThreadDispatcher.ProcessDispatcherPendingTasks();

            // Reached only after the loop above has seen the old name in BaseObjects, so the
            // indexer finds the entry here.
            HHBaseObject obj = HHBaseObjectManager.BaseObjects[PreviousBaseObjectFullName];

            obj.FullName = NextBaseObjectFullName;

            HHActions.ActionManager.EndDiscardActions();
        }

        protected override void UnExecuteCore() {
            HHActions.ActionManager.BeginDiscardActions();

            // wait for unlock
            while(!HHBaseObjectManager.BaseObjects.ContainsKey(NextBaseObjectFullName))
                ThreadDispatcher.ProcessDispatcherPendingTasks();

            HHBaseObject obj = HHBaseObjectManager.BaseObjects[NextBaseObjectFullName];
            // Undo mirrors ExecuteCore with the two names swapped.
            obj.FullName = PreviousBaseObjectFullName;
            HHActions.ActionManager.EndDiscardActions();
        }

        public override void ProtectedSerialize() {
            AddXmlAttribute("Type", StaticActionName);
            AddXmlAttribute("PreviousName", System.IO.Path.GetFileName(PreviousBaseObjectFullName));
            AddXmlAttribute("NextName", System.IO.Path.GetFileName(NextBaseObjectFullName));
        }

        static public void GetActionFromXmlNodeSpecialized(XmlNode node, string filePath) {
            if(node.Attributes["Type"].Value != StaticActionName) { return; }

            // With filePath "Scene" and saved names "A" and "B", the object "Scene/A" is fetched
            // or created and then renamed to "Scene/B".
            string previousName = filePath + "/" + node.Attributes["PreviousName"].Value;
            string nextName = filePath + "/" + node.Attributes["NextName"].Value;

            AsyncBaseObjectResult res = new AsyncBaseObjectResult();
            HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(previousName, res);
            HHBaseObject obj = res.GetObject();
            // A null result skips the rename without an error.
            if(obj != null) { obj.FullName = nextName; }
        }
    }
}
