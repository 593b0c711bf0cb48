using System.ComponentModel;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit.Security
{
    /// <summary>
    /// Interaction logic for SecurityLoginView.xaml
    /// </summary>
    public partial class SecurityLoginView : CustomWindow
    {
        #region Constructor
        /// <summary>
        /// Window that sizes itself to the login panel bound in SecurityLoginPanel.
        /// </summary>
        public SecurityLoginView()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// A finished login closes the window through LoginFinishedOrCancelled with a true result.
        /// Any other close (Cancel, Esc or the close box) asks the view model's CancelSave, which
        /// says whether the window may close.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            if (DialogResult != true)
            {
                bool allowClose = true;
                e.Cancel = CommandExecutionManager.TryExecuteCommand(DataContext, null, false, null, "CancelSave", out allowClose) && !allowClose;
            }
        }
    }
}
