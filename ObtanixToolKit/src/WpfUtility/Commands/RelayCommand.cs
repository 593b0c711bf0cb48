/*
 * ICommand built from an execute delegate and an optional can-execute predicate.
 */
using System;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.Commands
{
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
            // An execute delegate is required; only the predicate may be null.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF asks CanExecute again
        /// at its own requery points, such as after input or focus changes, and not on a call from
        /// this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }
    }
}
