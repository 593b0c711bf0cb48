using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    public partial class ToolDeploymentView : CustomWindow
    {
        /// <summary>
        /// Deployment window whose layout is defined in XAML.
        /// </summary>
        public ToolDeploymentView()
        {
            InitializeComponent();
        }
    }
}
