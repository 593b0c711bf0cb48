using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.Commands
{
    /// <summary>
    /// Command binding that calls methods, named by CanExecute and Executed, on the data context of
    /// the element that holds the binding. Without a data context the command cannot execute.
    /// </summary>
    public class DataContextCommandBinding : CommandBinding
    {
        public DataContextCommandBinding(ICommand command)
            : base(command)
        {
            base.CanExecute += OnCanExecute;
            base.Executed += OnExecuted;
        }

        /// <summary>Name of a parameterless bool method on the data context; null means always executable.</summary>
        public new string CanExecute { get; set; }

        /// <summary>Name of a parameterless method on the data context.</summary>
        public new string Executed { get; set; }

        private void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            object dataContext = (sender as FrameworkElement)?.DataContext;
            e.CanExecute = dataContext != null && (CanExecute == null || (bool)Invoke(dataContext, CanExecute));
            e.Handled = true;
        }

        private void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            object dataContext = (sender as FrameworkElement)?.DataContext;
            if (dataContext != null && Executed != null)
                Invoke(dataContext, Executed);
            e.Handled = true;
        }

        private static object Invoke(object target, string methodName)
        {
            return target.GetType().GetMethod(methodName, System.Type.EmptyTypes).Invoke(target, null);
        }
    }
}
