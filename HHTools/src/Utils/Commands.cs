using System;
using System.Windows.Input;

namespace HHTools.Utils
{
    /// <summary>
    /// An ICommand that runs an action; the action takes the command parameter or nothing.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute) : base(o => execute())
        {
        }

        public DelegateCommand(Action<object> execute) : base(execute)
        {
        }
    }

    /// <summary>
    /// An ICommand whose action takes the command parameter as a T.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> m_Execute;

        public DelegateCommand(Action<T> execute)
        {
            m_Execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_Execute((T)parameter);
        }
    }
}
