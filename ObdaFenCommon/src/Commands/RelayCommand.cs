using System;
using System.Windows.Input;

namespace ObdaFen.Common.Commands
{
    /// <summary>
    /// An ICommand that hands Execute and CanExecute to the given delegates; CanExecuteChanged follows CommandManager.RequerySuggested.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> mExecute;
        private readonly Predicate<object> mCanExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));

            mExecute = execute;
            mCanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return mCanExecute == null || mCanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            mExecute(parameter);
        }
    }
}
