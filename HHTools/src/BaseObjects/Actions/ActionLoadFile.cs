/*
 * Records the loading of a file as an undoable action that keeps a copy of the file's whole text.
 * Register wraps the recording in BeginAction and EndAction, but it queues _Register on the UI
 * thread with BeginInvoke. The action is therefore built, and the file read, only when the
 * dispatcher runs that queued call. Redo and undo only open and close a discard span.
 */
using HHActions;
using System;
using System.IO;
using System.Xml;

namespace HHTools.BaseObjects.Actions {
    public class ActionLoadFile : AbstractAction {
        public const string StaticActionName = "LoadFile";

        private bool IgnoreFirstExecute;

        private string FileContent;
        private string Name;

        public static bool NotRegister;

        protected ActionLoadFile(HHBaseObjectFile file) {
            ActionName = StaticActionName;
            ActionDescription = "Load file : " + file.Path;
            IgnoreFirstExecute = true;
            // VirtualToPhysical maps the editor path to a disk path; the whole text is read at
            // construction, so a missing or unreadable file throws here.
            using(StreamReader reader = new System.IO.StreamReader(EditorBackend.VirtualToPhysical(file.Path))) {
                FileContent = reader.ReadToEnd();
            }
            Name = file.Path;
            _IsUndoable = true;
        }

        static public void _Register(HHBaseObjectFile file) {
            if(file.ActionManager != null) {
                if(file.ActionManager.ReadyToRegisterNewAction()) {
                    ActionLoadFile newAction = new ActionLoadFile(file);
                    file.ActionManager.RecordAction(newAction);
                }
            }
        }

        public static void Register(HHBaseObjectFile file) {
            if(file.ActionManager == null) { return; }
            file.ActionManager.BeginAction();
            DispatcherHelper.UIThread.BeginInvoke((Action<HHBaseObjectFile>)_Register, file);
            file.ActionManager.EndAction();
        }

        protected override void ExecuteCore() {
            if(IgnoreFirstExecute) {
                IgnoreFirstExecute = false;
                return;
            }
            HHActions.ActionManager.BeginDiscardActions();
            HHActions.ActionManager.EndDiscardActions();
        }

        protected override void UnExecuteCore() {
            // NotRegister is true only while BeginDiscardActions runs, and it is cleared before
            // EndDiscardActions.
            NotRegister = true; HHActions.ActionManager.BeginDiscardActions(); NotRegister = false;
            HHActions.ActionManager.EndDiscardActions();
        }
        public override void ProtectedSerialize() {
            AddXmlAttribute("Type", StaticActionName);
            // Only the type and the full text are written; Name is not saved.
            AddXmlAttribute("FileContent", FileContent);
        }

        static public void GetActionFromXmlNodeSpecialized(XmlNode node, HHBaseObjectFile file) {
            if(node.Attributes["Type"].Value != StaticActionName) { return; }

            ActionLoadFile a = new ActionLoadFile(file);
        }
    }
}
