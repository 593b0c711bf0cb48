/*
 * Lets a PasswordBox's password take part in data binding through attached properties. Setting
 * BindPassword to true hooks PasswordChanged, so typing copies Password into BoundPassword, and a
 * change to BoundPassword from the binding source is written into the box. UpdatingPassword marks
 * the copy that comes from the box, so that change is not written back into it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Holds only static members; the state lives in attached values on each PasswordBox.
    /// </summary>
    public class PasswordBoxAssistant
    {
        /// <summary>
        /// Does nothing until BindPassword is true, so a BoundPassword value set earlier never
        /// reaches the box. The handler is detached while Password is set so that the assignment
        /// does not run HandlePasswordChanged again.
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = d as PasswordBox;
            if (passwordBox == null || !GetBindPassword(d))
            {
                return;
            }

            passwordBox.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string) e.NewValue;

            // Skipped when the change came from HandlePasswordChanged, because the box already
            // holds that text.
            if (!GetUpdatingPassword(passwordBox))
            {
                passwordBox.Password = newPassword;
            }

            passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = dp as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            var oldBind = (bool) e.OldValue;
            var newBind = (bool) e.NewValue;

            // Detaching on the old true value and attaching on the new one means toggling never
            // leaves two subscriptions.
            if (oldBind)
            {
                passwordBox.PasswordChanged -= HandlePasswordChanged;
            }

            if (newBind)
            {
                passwordBox.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            // The flag brackets the write so that OnBoundPasswordChanged, which runs synchronously
            // inside SetValue, sees it set.
            SetUpdatingPassword(passwordBox, true);
            SetBoundPassword(passwordBox, passwordBox.Password);
            SetUpdatingPassword(passwordBox, false);
        }

        /// <summary>
        /// The default is the empty string, and the callback runs only when the value actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof (string), typeof (PasswordBoxAssistant),
                                                new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword =
            DependencyProperty.RegisterAttached("BindPassword", typeof (bool), typeof (PasswordBoxAssistant),
                                                new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// Private, so only this class sets the re-entry flag.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof (bool), typeof (PasswordBoxAssistant),
                                                new PropertyMetadata(false));

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool) dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string) dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool) dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
