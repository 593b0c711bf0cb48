/*
 * Attached property that lets a binding close a dialog. When DialogResult on a Window changes to a
 * non-null value, that value becomes the window's own DialogResult and the window's DataContext is
 * cleared.
 */
using System.Windows;

namespace Obtanix.ToolKit.WpfUtility
{
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        private static void DialogResultChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            if (window != null && e.NewValue != null)
            {
                // Assigning Window.DialogResult closes a window shown with ShowDialog. Null values
                // are filtered out above, so resetting the property does not close anything.
                window.DialogResult = e.NewValue as bool?;
                if (e.NewValue != null)
                {
                    window.DataContext = null;
                }
            }
        }

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
