using System.Windows.Controls;

namespace Obtanix.ToolKit.Security
{
    public partial class XcpProgrammingSecurityLoginView : UserControl
    {
        public XcpProgrammingSecurityLoginView()
        {
            InitializeComponent();
        }
    }
}
