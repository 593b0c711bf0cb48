using System.Windows.Controls;

namespace Obtanix.ToolKit.Security
{
    public partial class SeedKeySecurityLoginView : UserControl
    {
        public SeedKeySecurityLoginView()
        {
            InitializeComponent();
        }
    }
}
