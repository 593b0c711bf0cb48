/*
 * Window base class that binds the five standard SystemCommands (close, maximize, minimize,
 * restore and show system menu) to their SystemCommands actions, so custom-drawn chrome can use
 * these commands for its buttons. Maximize and restore are enabled only when ResizeMode is
 * CanResize or CanResizeWithGrip. Minimize is enabled for any mode except NoResize. The system
 * menu is always enabled and opens at the current mouse position.
 */
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows;

namespace Obtanix.ToolKit.WpfUtility
{
	public class CustomWindow : Window
	{
        public CustomWindow()
		{
			CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.ShowSystemMenuCommand, ShowSystemMenuCommand, OnCanAlways));
		}

        private void ShowSystemMenuCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The cursor position is in device pixels, and the TransformFromDevice matrix converts
            // it to device-independent units. For example, at 150% scaling a cursor at (300, 150)
            // becomes (200, 100), the unit ShowSystemMenu expects.
            var dpiMatrix = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            var dpiCursorPos = dpiMatrix.Transform(GetMousePosition());
            SystemCommands.ShowSystemMenu(this, dpiCursorPos);
        }

        private Point GetMousePosition()
        {
            // Reads the screen cursor position through Windows Forms, so the project must
            // reference that assembly.
            var p = System.Windows.Forms.Control.MousePosition;
            return new Point(p.X, p.Y);
        }

        private void OnCanAlways(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
	}
}
