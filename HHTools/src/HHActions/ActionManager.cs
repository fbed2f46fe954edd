using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using HHTools;

namespace HHActions
{
    /// <summary>
    /// Undo/redo of the edits made to the object files registered with it. Actions are recorded
    /// once applied; a transaction gathers the actions recorded while it is open into one step.
    /// The history of applied actions is saved to and replayed from XML (.pkah files).
    /// </summary>
    public class ActionManager
    {
        /// <summary>
        /// Above zero while actions must not be recorded (replays, merges); shared by all managers.
        /// </summary>
        public static int DiscardActionInterlocked = 0;
        /// <summary>
        /// Actions being registered (BeginAction/EndAction), in any manager.
        /// </summary>
        public static int ActionRunning = 0;
        static int ExecutingActions = 0;
        static int PendingTransactions = 0;

        public History History { get; private set; } = new History();
        public List<HHBaseObjectFile> RegisteredFiles { get; private set; } = new List<HHBaseObjectFile>();
        /// <summary>
        /// Called with a description each time the history changes (the history panel listens).
        /// </summary>
        public Action<string> RefreshActionManagerNotifier;
        /// <summary>
        /// Above zero while this manager applies actions: nothing is recorded meanwhile.
        /// </summary>
        public int NbCurrentAction = 0;

        private bool IsRecording = true;
        private Stack<MultiAction> Transactions = new Stack<MultiAction>();

        public int NPendingTransaction { get { return Transactions.Count; } }
        public bool CanUndo { get { return History.CurrentState.PreviousAction != null; } }
        public bool CanRedo { get { return History.CurrentState.NextAction != null; } }

        public static void BeginDiscardActions() { Interlocked.Increment(ref DiscardActionInterlocked); }
        public static void EndDiscardActions() { Interlocked.Decrement(ref DiscardActionInterlocked); }
        public static bool IsOneActionIsExectuting() { return ExecutingActions > 0; }
        public static bool IsOnePendingTransaction() { return PendingTransactions > 0; }

        public void BeginAction() { Interlocked.Increment(ref ActionRunning); }
        public void EndAction() { Interlocked.Decrement(ref ActionRunning); }

        public void RegisterFile(HHBaseObjectFile file)
        {
            if (!RegisteredFiles.Contains(file))
                RegisteredFiles.Add(file);
        }

        public void UnregisterFile(HHBaseObjectFile file) { RegisteredFiles.Remove(file); }

        public void StopRecord() { IsRecording = false; }
        public void ReadyToRecord() { IsRecording = true; }

        public bool ReadyToRegisterNewAction()
        {
            return IsRecording && DiscardActionInterlocked <= 0 && NbCurrentAction <= 0;
        }

        /// <summary>
        /// Executes the action (the recorded edits skip their first Execute, being done already)
        /// and records it into the open transaction, or else at the end of the history. Returns
        /// false when it is not recorded.
        /// </summary>
        public bool RecordAction(IAction action)
        {
            bool record = ReadyToRegisterNewAction();
            Run(action.Execute);
            if (!record)
                return false;
            if (Transactions.Count > 0)
            {
                Transactions.Peek().Add(action);
                return true;
            }
            var previous = History.CurrentState.PreviousAction;
            if (previous == null || !action.AllowToMergeWithPrevious || !previous.TryToMerge(action))
                History.Append(action);
            Refresh(action.GetActionDescription());
            return true;
        }

        public void CreateAndRegisterGlobalTransaction(string name = null, string description = null, string objectPath = null)
        {
            Transactions.Push(new MultiAction(name, description));
            Interlocked.Increment(ref PendingTransactions);
        }

        public void CreateAndRegisterGlobalTransactionSilent(string name, string description, string objectPath)
        {
            CreateAndRegisterGlobalTransaction(name, description, objectPath);
        }

        /// <summary>
        /// Closes the innermost transaction: its actions become one step of the enclosing
        /// transaction, or of the history. An empty transaction leaves nothing.
        /// </summary>
        public void EndLastTransactionSilent()
        {
            if (Transactions.Count == 0)
                return;
            var transaction = Transactions.Pop();
            Interlocked.Decrement(ref PendingTransactions);
            if (transaction.Count == 0)
                return;
            if (Transactions.Count > 0)
                Transactions.Peek().Add(transaction);
            else
                History.Append(transaction);
        }

        public void EndLastTransaction()
        {
            EndLastTransactionSilent();
            Refresh("EndTransaction");
        }

        /// <summary>
        /// Ends the transaction from the UI queue once no field change is on its way, so the
        /// changes that the engine confirms later are still recorded into it.
        /// </summary>
        public void InvokeEndLastTransaction()
        {
            DispatcherHelper.UIThread.BeginInvoke(new Action(EndLastTransactionWhenIdle));
        }

        private void EndLastTransactionWhenIdle()
        {
            if (ActionsRunning.None())
                EndLastTransaction();
            else
                InvokeEndLastTransaction();
        }

        public void UndoSilently()
        {
            if (CanUndo)
                Run(History.MoveBack);
        }

        public void RedoSilently()
        {
            if (CanRedo)
                Run(History.MoveForward);
        }

        public void Undo()
        {
            UndoSilently();
            Refresh("Undo");
        }

        public void Redo()
        {
            RedoSilently();
            Refresh("Redo");
        }

        public void Clear()
        {
            History.Clear();
            Refresh("Clear");
        }

        /// <summary>
        /// Every action of the history, the applied ones first.
        /// </summary>
        public List<ActionDesc> EnumAllActions()
        {
            var ret = new List<ActionDesc>();
            bool applied = true;
            for (var node = History.Head; node.NextNode != null; node = node.NextNode)
            {
                if (node == History.CurrentState)
                    applied = false;
                ret.Add(new ActionDesc(node.NextAction, applied, node.NextNode == History.CurrentState));
            }
            return ret;
        }

        /// <summary>
        /// Writes the applied actions, in their order, under a root "History" element.
        /// </summary>
        public void SaveHistoryIntoXml(string path)
        {
            var doc = new XmlDocument();
            var root = (XmlElement)doc.AppendChild(doc.CreateElement("History"));
            // The file the actions apply to, so that importing the history replays them there.
            if (RegisteredFiles.Count > 0)
                root.SetAttribute("File", RegisteredFiles[0].Path);
            for (var node = History.Head; node != History.CurrentState; node = node.NextNode)
                node.NextAction.Serialize(doc, root);
            doc.Save(path);
        }

        /// <summary>
        /// Replays the actions of a saved history onto the registered files.
        /// </summary>
        public void LoadHistoryFromXml(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("Action"))
                AbstractAction.GetActionFromXmlNode(node, this);
            Refresh("LoadHistory");
        }

        private void Run(Action step)
        {
            NbCurrentAction++;
            Interlocked.Increment(ref ExecutingActions);
            try
            {
                step();
            }
            finally
            {
                Interlocked.Decrement(ref ExecutingActions);
                NbCurrentAction--;
            }
        }

        private void Refresh(string description)
        {
            if (RefreshActionManagerNotifier != null)
                RefreshActionManagerNotifier(description);
        }
    }
}
