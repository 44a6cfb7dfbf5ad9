using System;
using System.Windows.Input;

namespace BRASATEC.Windows.Application
{
    /// <summary>
    /// A command from an action and, optionally, a test of whether it may run. WPF asks the test
    /// again whenever the input changes.
    /// </summary>
    public class BasicCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canexecute;

        public BasicCommand(Action<object> execute, Func<object, bool> canexecute = null)
        {
            this.execute = execute;
            this.canexecute = canexecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canexecute == null || canexecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
