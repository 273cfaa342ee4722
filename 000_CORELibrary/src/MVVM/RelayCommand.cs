/*
 * Wraps an Action as an ICommand that is always enabled. CanExecuteChanged drops its handlers
 * because the answer never changes, and Execute ignores its parameter.
 */
using System;
using System.Windows.Input;

namespace CORE.MVVM.Template.ViewModels
{
    /// <summary>A command that runs an action and can always run.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
