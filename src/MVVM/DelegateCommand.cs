using System;
using System.Windows.Input;

namespace MVVM
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        /// <summary>
        /// The command can always execute, so it never raises this event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
