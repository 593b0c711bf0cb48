using Obtanix.ToolKit.WpfUtility;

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
    }
}
