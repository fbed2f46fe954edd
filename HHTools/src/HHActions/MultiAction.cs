using System.Collections.Generic;
using System.Xml;

namespace HHActions
{
    /// <summary>
    /// The actions gathered by one transaction, undone and redone as a single step. Saved in the
    /// history XML as an element of Type "Transaction" holding its actions' elements.
    /// </summary>
    public class MultiAction : List<IAction>, IMultiAction
    {
        private string Name;
        private string Description;

        public MultiAction(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public bool IsDelayed { get; set; }
        public bool AllowToMergeWithPrevious { get; set; }

        public string GetActionName() { return Name; }
        public string GetActionDescription() { return Description; }

        public void Execute()
        {
            foreach (var action in this)
                action.Execute();
        }

        /// <summary>
        /// Reverts the actions in the reverse of their recording order.
        /// </summary>
        public void UnExecute()
        {
            for (int i = Count - 1; i >= 0; --i)
                this[i].UnExecute();
        }

        public bool TryToMerge(IAction followingAction) { return false; }

        public void Serialize(XmlDocument doc, XmlNode current)
        {
            var node = doc.CreateElement("Action");
            node.SetAttribute("Type", "Transaction");
            node.SetAttribute("Name", Name ?? "");
            node.SetAttribute("Description", Description ?? "");
            foreach (var action in this)
                action.Serialize(doc, node);
            current.AppendChild(node);
        }

        /// <summary>
        /// Replays the saved actions of a transaction, in their order.
        /// </summary>
        public static void GetActionFromXmlNodeSpecialized(XmlNode node, ActionManager actionManager)
        {
            foreach (XmlNode child in node.SelectNodes("Action"))
                AbstractAction.GetActionFromXmlNode(child, actionManager);
        }
    }
}
