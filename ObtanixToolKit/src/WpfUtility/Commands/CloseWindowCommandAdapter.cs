using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Obtanix.ToolKit.WpfUtility.Commands
{
    /// <summary>
    /// Icommand Adapter to prompt to close a WPF. MarkupExtension enabled for XAML command specification (CloseWindowCommandAdapter "script.CloseOK")
    /// </summary>
    public class CloseWindowCommandAdapter : MarkupExtension, ICommand
    {
        /// <summary>
        /// Element the command was declared on, or the owner of the input binding that holds it.
        /// Its DataContext is where the CanExecute and AllowClose methods are looked up.
        /// </summary>
        private object _target;
        /// <summary>
        /// Found by walking up from _target when the target is set. If the element was not yet
        /// inside a window at that moment, it is looked up again when the command runs.
        /// </summary>
        private Window _parentWindow;

        /// <summary>
        /// Constructor when used as Markup extension
        /// </summary>
        public CloseWindowCommandAdapter()
        {

        }
        /// <summary>
        /// Constructor used when generating a new command from this
        /// </summary>
        /// <param name="canExecute">The bound method to execute for the continuing command</param>
        /// <param name="allowClose">The bound method for allowing the parent window to close</param>
        /// <param name="target">the parent window</param>
        private CloseWindowCommandAdapter(string canExecute, string allowClose, object target)
        {
            this.CanExecute = canExecute;
            this.AllowClose = allowClose;
            this._target = target;

            this.InitializeParentWindow();

        }

        /// <summary>
        /// Binds to a method that can be used when executing the command and throwing a Window closing event during CanExecute (allowClose binding is prefered over this one)
        /// </summary>
        public string CanExecute
        {
            get;
            set;
        }

        /// <summary>
        /// Binds to a method that when executed will allow the parent window to close
        /// </summary>
        public string AllowClose
        {
            get;
            set;
        }

        /// <summary>
        /// Markup extension for XAML command specification
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // This service reports which object and property the extension is being applied to.
            var targetService = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (targetService == null)
            {
                throw new Exception("IProvideValueTarget could not be resolved.");
            }

            // For a key or mouse gesture the target object is the InputBinding itself, which has
            // no DataContext. The owner of the bindings collection is used in its place.
            var targetObject = targetService.TargetObject as InputBinding != null ? this.GetInputBindingsCollectionOwner(targetService) : targetService.TargetObject;

            // The first call keeps its target and returns this instance. Later calls on an
            // instance that already has a target return a fresh adapter bound to the new element.
            // The new element is passed on to it as its target.
            if (_target == null)
            {
                _target = targetObject;
                InitializeParentWindow();
                return this;
            }
            else
            {
                //We get called twice for some reason, the second time we create a CommandAdapter command for the command executer.
                return new CloseWindowCommandAdapter(this.CanExecute, this.AllowClose, targetObject);
            }
        }

        /// <summary>
        /// Gets the _owner object that owns the currently bound input binding, used to get to the CLOK binding from a button
        /// </summary>
        /// <param name="targetService"></param>
        /// <returns></returns>
        private object GetInputBindingsCollectionOwner(IProvideValueTarget targetService)
        {
            // Reads non-public members of WPF's XAML parsing internals by name. If a member is not
            // found, null is returned and the command has no target.
            var contextField = targetService.GetType().GetField("_xamlContext", BindingFlags.Instance | BindingFlags.NonPublic);
            if (contextField != null)
            {
                var context = contextField.GetValue(targetService);
                var parentProperty = context.GetType().GetProperty("GrandParentInstance");
                if (parentProperty != null)
                {
                    object parent = parentProperty.GetGetMethod().Invoke(context, null);
                    var ownerField = parent.GetType().GetField("_owner", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (ownerField != null)
                    {
                        return ownerField.GetValue(parent);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Re-evaluation follows CommandManager.RequerySuggested, which WPF raises on input and
        /// focus changes. This class raises no event of its own.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Uses the binding method of CanExecute to allow us to prompt to abort the window close
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        bool ICommand.CanExecute(object parameter)
        {
            // An empty or whitespace method name means the command is always enabled.
            if (string.IsNullOrWhiteSpace(this.CanExecute))
                return true;

            bool canExecute = false;

            // Without a DataContext the command stays disabled.
            var context = GetDataContext(_target);
            if (context != null)
            {
                CommandExecutionManager.TryExecuteCommand(context, parameter, false, null, this.CanExecute, out canExecute);
            }

            return canExecute;
        }

        /// <summary>
        /// ICComand Execute method to close the screen
        /// </summary>
        /// <param name="parameter"></param>
        void ICommand.Execute(object parameter)
        {
            // Inside a modal loop, setting DialogResult closes the window and makes ShowDialog
            // return true. Otherwise, or if the window is not a dialog, Close is called. In both
            // branches the handler is attached first, so the AllowClose check runs for this close.
            if (_parentWindow == null)
                InitializeParentWindow();

            if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
            {
                // The handler is attached only here and detaches itself. The check therefore
                // applies only to closes started by this command, not to other ways of closing the
                // window.
                _parentWindow.Closing += OnWindowClosing;
                try
                {
                    _parentWindow.DialogResult = true;
                }
                catch (InvalidOperationException)
                {
                    _parentWindow.Close();
                }
            }
            else
            {
                _parentWindow.Closing += OnWindowClosing;
                _parentWindow.Close();
            }
        }

        /// <summary>
        /// Gets the DataContext of either a FrameworkContentElement or FrameworkElement
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static object GetDataContext(object element)
        {
            var fe = element as FrameworkElement;
            if (fe != null)
                return fe.DataContext;

            var fce = element as FrameworkContentElement;
            if (fce != null)
                return fce.DataContext;

            return null;
        }

        /// <summary>
        /// Initializes our parent window
        /// </summary>
        private void InitializeParentWindow()
        {
            _parentWindow = FindParentWindow(_target);
        }

        /// <summary>
        /// Finds our parent window depending on if object is FE or FCE
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static Window FindParentWindow(object element)
        {
            if (element == null)
                return null;

            if (element is Window)
                return element as Window;

            var fe = element as FrameworkElement;
            if (fe != null)
            {
                // The logical parent is tried first, then the visual parent, which reaches a
                // window from elements that have no logical parent, such as those created by a
                // template.
                var window = FindParentWindow(fe.Parent);
                return window ?? FindParentWindow(VisualTreeHelper.GetParent(fe));
            }

            var fce = element as FrameworkContentElement;
            if (fce != null)
            {
                // Content elements are not visuals, so only the logical parent is followed.
                return FindParentWindow(fce.Parent);
            }

            return null;
        }

        /// <summary>
        /// Handls the close functionality
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnWindowClosing(object sender, CancelEventArgs e)
        {
            Window win = sender as Window;
            if (win == null)
                return;

            bool allowClose = false;

            var context = GetDataContext(_target);
            if (context != null)
            {
                CommandExecutionManager.TryExecuteCommand(context, null, false, null, this.AllowClose, out allowClose);
            }

            // An empty AllowClose always permits closing, whatever the lookup reported.
            if (string.IsNullOrWhiteSpace(this.AllowClose))
                allowClose = true;

            // Detached whether or not the close is allowed. After a cancelled close the command
            // must run again for the check to repeat.
            _parentWindow.Closing -= this.OnWindowClosing;
            e.Cancel = !allowClose;

        }

    }
}
