/*
 * Attached IsFocused property that keeps keyboard focus and a bound bool? in step in both
 * directions. Setting it to true focuses the element and selects all text in a TextBox, while the
 * element's GotFocus and LostFocus write true and false back. The null default marks an element
 * whose focus handlers are not attached yet; they are attached on the first change away from null.
 * If the element is hidden when the value changes, focusing is retried once it becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.WpfUtility
{
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool?),
            typeof(FocusExtension), new FrameworkPropertyMetadata((bool?)null,
            new PropertyChangedCallback(IsFocusedChanged)));

        public static bool? GetIsFocused(DependencyObject element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            return (bool?)element.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject element, bool? value)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.SetValue(IsFocusedProperty, value);
        }

        private static void IsFocusedChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is set on anything other than a FrameworkElement.
            FrameworkElement fe = (FrameworkElement)d;

            // Only a change from null attaches the handlers, so toggling between true and false
            // adds no duplicates.
            if (e.OldValue == null)
            {
                fe.GotFocus += FrameworkElementGotFocus;
                fe.LostFocus += FrameworkElementLostFocus;
            }

            // A hidden element cannot take focus, so a visibility handler is registered here. It
            // detaches itself once it has focused the element.
            if (!fe.IsVisible)
            {
                fe.IsVisibleChanged += FrameworkElementIsVisibleChanged;
            }

            if (e.NewValue as bool? == true)
            {
                // SelectAll applies only when the element is a TextBox.
                fe.Focus();
                if (fe is TextBox) ((TextBox)fe).SelectAll();
            }
        }

        private static void FrameworkElementIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = (FrameworkElement)sender;

            if (fe.IsVisible)
            {
                // Only a pending true gives focus. When the value is false, the handler stays
                // attached for later visibility changes.
                if ((bool?)((FrameworkElement)sender).GetValue(IsFocusedProperty) == true)
                {
                    fe.IsVisibleChanged -= FrameworkElementIsVisibleChanged;
                    fe.Focus();
                    if (fe is TextBox) ((TextBox)fe).SelectAll();
                }
            }
        }

        private static void FrameworkElementGotFocus(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).SetValue(IsFocusedProperty, true);
        }

        private static void FrameworkElementLostFocus(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).SetValue(IsFocusedProperty, false);
        }
    }
}
