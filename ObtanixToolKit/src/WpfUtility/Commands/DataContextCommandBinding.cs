using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.Commands
{
    /// <summary>
    /// Command binding that calls methods, named by CanExecute and Executed, on the data context of
    /// the element that holds the binding. Without a data context the command cannot execute. A
    /// method takes no argument, or one object argument that receives the command parameter.
    /// </summary>
    public class DataContextCommandBinding : CommandBinding
    {
        public DataContextCommandBinding()
        {
            base.CanExecute += OnCanExecute;
            base.Executed += OnExecuted;
        }

        public DataContextCommandBinding(ICommand command)
            : this()
        {
            Command = command;
        }

        /// <summary>Name of a bool method on the data context; null means always executable.</summary>
        public new string CanExecute { get; set; }

        /// <summary>Name of a method on the data context.</summary>
        public new string Executed { get; set; }

        private void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            object dataContext = (sender as FrameworkElement)?.DataContext;
            e.CanExecute = dataContext != null && (CanExecute == null || (bool)Invoke(dataContext, CanExecute, e.Parameter));
            e.Handled = true;
        }

        private void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            object dataContext = (sender as FrameworkElement)?.DataContext;
            if (dataContext != null && Executed != null)
                Invoke(dataContext, Executed, e.Parameter);
            e.Handled = true;
        }

        private static object Invoke(object target, string methodName, object parameter)
        {
            var method = target.GetType().GetMethod(methodName, System.Type.EmptyTypes);
            if (method != null)
                return method.Invoke(target, null);
            return target.GetType().GetMethod(methodName, new[] { typeof(object) }).Invoke(target, new[] { parameter });
        }
    }
}
