// Stand-in for the Apex MVVM library (not available here): only the Command this program uses.
using System;
using System.Windows.Input;

namespace Apex.MVVM
{
    /// <summary>
    /// An ICommand that runs the action it is built from; it can always execute.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> action;

        public Command(Action<object> action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            action(parameter);
        }
    }
}
