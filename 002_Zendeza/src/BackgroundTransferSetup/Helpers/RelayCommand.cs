/*
 * Wraps an execute delegate and an optional can-execute predicate as a WPF ICommand. Availability
 * is tied to CommandManager.RequerySuggested, so the UI re-evaluates CanExecute whenever WPF
 * suggests a requery.
 */
using System;
using System.Windows.Input;

namespace BackgroundTransferSetup.Helpers
{
    /// <summary>
    /// Command relaying its execution to delegates
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate supplied, the command is always executable.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to the static RequerySuggested event rather than stored in
            // this instance.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
