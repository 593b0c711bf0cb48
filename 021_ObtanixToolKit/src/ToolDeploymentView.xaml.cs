using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    public partial class ToolDeploymentView : CustomWindow
    {
        /// <summary>
        /// Deployment window whose layout, a single label, is defined in XAML.
        /// </summary>
        public ToolDeploymentView()
        {
            InitializeComponent();
        }
    }
}
