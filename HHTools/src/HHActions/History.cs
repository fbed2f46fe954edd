namespace HHActions
{
    /// <summary>
    /// A state of the history, between the action that led to it and the one that leads on.
    /// </summary>
    public class HistoryNode
    {
        public IAction PreviousAction;
        public IAction NextAction;
        public HistoryNode PreviousNode;
        public HistoryNode NextNode;
    }

    /// <summary>
    /// Linear undo history: the states from Head on, CurrentState being the one now applied.
    /// Actions before CurrentState are applied, the ones after it can be redone.
    /// </summary>
    public class History
    {
        public HistoryNode Head { get; private set; } = new HistoryNode();
        public HistoryNode CurrentState { get; private set; }

        public History()
        {
            CurrentState = Head;
        }

        /// <summary>
        /// Adds an already applied action after the current state; what could be redone is lost.
        /// </summary>
        public void Append(IAction action)
        {
            var node = new HistoryNode() { PreviousAction = action, PreviousNode = CurrentState };
            CurrentState.NextAction = action;
            CurrentState.NextNode = node;
            CurrentState = node;
        }

        public void MoveBack()
        {
            CurrentState.PreviousAction.UnExecute();
            CurrentState = CurrentState.PreviousNode;
        }

        public void MoveForward()
        {
            CurrentState.NextAction.Execute();
            CurrentState = CurrentState.NextNode;
        }

        public void Clear()
        {
            Head = new HistoryNode();
            CurrentState = Head;
        }
    }
}
