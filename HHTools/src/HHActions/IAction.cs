using System.Xml;

namespace HHActions
{
    /// <summary>
    /// One undoable step of the history: Execute applies it, UnExecute reverts it.
    /// </summary>
    public interface IAction
    {
        void Execute();
        void UnExecute();
        /// <summary>
        /// Lets the last recorded action absorb the one recorded after it.
        /// </summary>
        bool TryToMerge(IAction followingAction);
        bool AllowToMergeWithPrevious { get; set; }
        string GetActionName();
        string GetActionDescription();
        void Serialize(XmlDocument doc, XmlNode current);
    }
}
