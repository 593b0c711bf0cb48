using System;
using System.Linq;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.Commands
{
    /// <summary>
    /// Used by the view model to bind to our Relay Command Bindings
    /// </summary>
    public class RelayCommandBinding : CommandBinding, IDisposable
    {
        //Execute and canexecute references from the view model
        private readonly Action<object> _execute;
        /// <summary>
        /// May be null when the two-argument constructor is used.
        /// </summary>
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Constructor from view model, passing us can execute and execute of a command
        /// </summary>
        /// <param name="command"></param>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public RelayCommandBinding(ICommand command, Action<object> execute, Predicate<object> canExecute) 
            : base(command)
        {
            _execute = execute;
            _canExecute = canExecute;

            //Register our own events for canexecute and execute
            this.CanExecute += OnCanExecute;
            // These handlers take effect once this binding is added to an element's
            // CommandBindings.
            this.Executed += OnExecuted;
        }

        /// <summary>
        /// Constructor overload allowing binding of execute method
        /// </summary>
        /// <param name="command"></param>
        /// <param name="execute"></param>
        public RelayCommandBinding(ICommand command, Action<object> execute)
            : this(command, execute, null)
        {
            
        }

        /// <summary>
        /// Only detaches the handlers. The binding remains in any CommandBindings collection it was
        /// added to.
        /// </summary>
        public void Dispose()
        {
            this.CanExecute -= OnCanExecute;
            this.Executed -= OnExecuted;
        }

        /// <summary>
        /// Handles the execute method of event handlers, sends the execution to the view model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (_execute != null)
                _execute(e.Parameter);

            // Marking the event handled stops routing, so an outer binding for the same command
            // does not also run.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the can execute event of event handlers, sends the can execute to the view model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool? result =  _canExecute?.Invoke(e.Parameter);
            e.CanExecute = result ?? true;
            // Handled here as well, so an outer binding cannot override the result.
            e.Handled = true;
        }

    }
}
