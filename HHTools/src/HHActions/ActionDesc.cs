namespace HHActions
{
    /// <summary>
    /// One entry of the history list shown by ActionHistory.
    /// </summary>
    public class ActionDesc
    {
        private IAction Action;

        /// <summary>
        /// The last applied action, the one the next undo reverts.
        /// </summary>
        public bool IsCurrentAction { get; private set; }
        public bool IsActionApplied { get; private set; }

        public ActionDesc(IAction action, bool isActionApplied, bool isCurrentAction)
        {
            Action = action;
            IsActionApplied = isActionApplied;
            IsCurrentAction = isCurrentAction;
        }

        public IAction GetAction() { return Action; }

        public override string ToString()
        {
            var description = Action.GetActionDescription();
            return string.IsNullOrEmpty(description) ? Action.GetActionName() : description;
        }
    }
}
