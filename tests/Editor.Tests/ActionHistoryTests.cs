/*
 * Checks the undo history of ActionManager with small Step actions that append "+id" to a shared
 * log when applied and "-id" when reverted, so the exact order of every apply and revert can be
 * compared to an expected list. The tests cover undo and redo, nested transactions that collapse
 * into one entry, recording that is switched off, and the XML written by SaveHistoryIntoXml. Each
 * test builds its own manager, but BeginDiscardActions, EndDiscardActions and
 * IsOnePendingTransaction are called on the type rather than on that manager.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using HHActions;
using Xunit;

namespace Editor.Tests
{
    public class ActionHistoryTests
    {
        /// <summary>
        /// The smallest possible action: applying and reverting it only write to the log, and its
        /// description "step id" is the text the assertions read back from history entries.
        /// </summary>
        class Step : AbstractAction
        {
            readonly List<string> Log;
            readonly string Id;

            public Step(List<string> log, string id)
            {
                Log = log;
                Id = id;
                ActionName = "Step";
                ActionDescription = "step " + id;
            }

            protected override void ExecuteCore() { Log.Add("+" + Id); }
            protected override void UnExecuteCore() { Log.Add("-" + Id); }

            /// <summary>
            /// Writes the Type and Id attributes that the saved-history test reads back from each
            /// Action element.
            /// </summary>
            public override void ProtectedSerialize()
            {
                AddXmlAttribute("Type", "Step");
                AddXmlAttribute("Id", Id);
            }
        }

        /// <summary>
        /// Trace: a and b are applied as they are recorded, undo reverts b, redo applies it again,
        /// undo reverts it once more, then recording c drops the undone b, so only a and c remain,
        /// c is the current entry and nothing is left to redo.
        /// </summary>
        [Fact]
        public void Undo_and_redo_walk_the_history_and_a_new_action_drops_the_redo_part()
        {
            var log = new List<string>();
            var manager = new ActionManager();
            manager.RecordAction(new Step(log, "a"));
            manager.RecordAction(new Step(log, "b"));
            manager.Undo();
            Assert.True(manager.CanRedo);
            manager.Redo();
            manager.Undo();
            manager.RecordAction(new Step(log, "c"));

            Assert.Equal(new[] { "+a", "+b", "-b", "+b", "-b", "+c" }, log);
            Assert.False(manager.CanRedo);
            var entries = manager.EnumAllActions();
            Assert.Equal(new[] { "step a", "step c" }, entries.Select(e => e.ToString()));
            Assert.True(entries[1].IsCurrentAction);
        }

        /// <summary>
        /// Ending the inner transaction folds b into the outer one, so a single entry named by the
        /// outer description remains. The third transaction records nothing and leaves no entry,
        /// and one undo reverts b before a.
        /// </summary>
        [Fact]
        public void A_transaction_is_undone_as_one_step_in_reverse_order()
        {
            var log = new List<string>();
            var manager = new ActionManager();
            manager.CreateAndRegisterGlobalTransaction("Drop", "Drop node");
            manager.RecordAction(new Step(log, "a"));
            manager.CreateAndRegisterGlobalTransaction();
            manager.RecordAction(new Step(log, "b"));
            Assert.True(ActionManager.IsOnePendingTransaction());
            manager.EndLastTransaction();
            manager.EndLastTransaction();
            manager.CreateAndRegisterGlobalTransaction("Empty", "nothing recorded");
            manager.EndLastTransaction();

            Assert.Equal(0, manager.NPendingTransaction);
            Assert.Equal("Drop node", Assert.Single(manager.EnumAllActions()).ToString());
            manager.Undo();
            Assert.Equal(new[] { "+a", "+b", "-b", "-a" }, log);
            Assert.False(manager.CanUndo);
        }

        /// <summary>
        /// Covers two ways of not recording, the static discard mode and StopRecord on the manager:
        /// RecordAction still applies the action, as the log shows, but returns false and leaves
        /// nothing to undo.
        /// </summary>
        [Fact]
        public void Discarded_or_stopped_recording_applies_the_action_without_recording_it()
        {
            var log = new List<string>();
            var manager = new ActionManager();
            ActionManager.BeginDiscardActions();
            Assert.False(manager.ReadyToRegisterNewAction());
            Assert.False(manager.RecordAction(new Step(log, "a")));
            ActionManager.EndDiscardActions();
            manager.StopRecord();
            Assert.False(manager.RecordAction(new Step(log, "b")));
            manager.ReadyToRecord();

            Assert.Equal(new[] { "+a", "+b" }, log);
            Assert.False(manager.CanUndo);
        }

        /// <summary>
        /// History before the save: a, then the Paste transaction holding b and c, then d, which
        /// the undo takes off. The file is expected to list only a and the transaction, with b and
        /// c as Action elements nested inside it.
        /// </summary>
        [Fact]
        public void The_saved_history_holds_the_applied_actions_with_transactions_nested()
        {
            var log = new List<string>();
            var manager = new ActionManager();
            manager.RecordAction(new Step(log, "a"));
            manager.CreateAndRegisterGlobalTransaction("Paste", "Paste Node");
            manager.RecordAction(new Step(log, "b"));
            manager.RecordAction(new Step(log, "c"));
            manager.EndLastTransaction();
            manager.RecordAction(new Step(log, "d"));
            manager.Undo();
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "h.pkah");

            manager.SaveHistoryIntoXml(path);

            var doc = new XmlDocument();
            doc.Load(path);
            var actions = doc.DocumentElement.SelectNodes("Action").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "Step", "Transaction" }, actions.Select(a => a.GetAttribute("Type")));
            Assert.Equal("a", actions[0].GetAttribute("Id"));
            Assert.Equal("Paste Node", actions[1].GetAttribute("Description"));
            Assert.Equal(new[] { "b", "c" }, actions[1].SelectNodes("Action").Cast<XmlElement>().Select(a => a.GetAttribute("Id")));
        }
    }
}
