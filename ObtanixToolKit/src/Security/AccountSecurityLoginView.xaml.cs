using System.Windows.Controls;

namespace Obtanix.ToolKit.Security
{
    public partial class AccountSecurityLoginView : UserControl
    {
        public AccountSecurityLoginView()
        {
            InitializeComponent();
        }
    }
}
