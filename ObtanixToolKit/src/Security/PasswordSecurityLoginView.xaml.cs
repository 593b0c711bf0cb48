/*
 * Code-behind for the password login panel that moves keyboard focus to the password box and
 * selects its whole text, so that typing replaces any earlier entry. Focus is set when the control
 * gets a visual parent, and again whenever the bindable FocusPasswordBox property becomes true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Interaction logic for PasswordSecurityLoginView.xaml
    /// </summary>
    public partial class PasswordSecurityLoginView : UserControl
    {
        #region Fields
        public static DependencyProperty FocusPasswordBoxProperty =
            DependencyProperty.Register("FocusPasswordBox", typeof(bool),
                typeof(PasswordSecurityLoginView),
                new PropertyMetadata(FocusPasswordBoxChanged));
        #endregion

        #region Constructor
        public PasswordSecurityLoginView()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        public bool FocusPasswordBox
        {
            get
            {
                return (bool)GetValue(FocusPasswordBoxProperty);
            }
            set
            {
                SetValue(FocusPasswordBoxProperty, value);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true while it is already
        /// true does not refocus; the value must go back to false first.
        /// </summary>
        private static void FocusPasswordBoxChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            PasswordSecurityLoginView view = (PasswordSecurityLoginView)d;
            if (view.FocusPasswordBox)
            {
                view.PasswordTextBox.Focus();
                view.PasswordTextBox.SelectAll();
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            PasswordTextBox.Focus();
        }

        /// <summary>
        /// Selecting on every keyboard focus also covers focus that arrives by Tab or mouse, not
        /// only through FocusPasswordBox.
        /// </summary>
        private void PasswordTextBox_GotKeyboardFocus(object sender,
            KeyboardFocusChangedEventArgs e)
        {
            PasswordTextBox.SelectAll();
        }
        #endregion
    }
}
