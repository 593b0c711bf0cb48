/*
 * An attached bool property that acts as a trigger. Setting it to true on a TextBox focuses the
 * box, selects all its text, and resets the property to false, so the next true triggers again.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.WpfUtility.TextBoxes
{
    public sealed class SelectAllHandler : FrameworkElement
    {
        public static readonly DependencyProperty IsAllTextSelectedProperty
            = DependencyProperty.RegisterAttached("IsAllTextSelected", typeof(bool), typeof(SelectAllHandler),
            new PropertyMetadata(IsAllTextSelectedChanged));

        public static bool GetIsAllTextSelected(TextBox textBox)
        { return (bool) textBox.GetValue(IsAllTextSelectedProperty); }

        public static void SetIsAllTextSelected(TextBox textBox, bool value)
        { textBox.SetValue(IsAllTextSelectedProperty, value); }

        private static void IsAllTextSelectedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is attached to anything other than a TextBox.
            var textBox = (TextBox)sender;
            if ((bool)e.NewValue)
            {
                textBox.Focus();
                textBox.SelectAll();
                // Without this reset, a later binding that sets true would raise no change and
                // nothing would happen.
                SetIsAllTextSelected(textBox, false);
            }
        }
    }
}
