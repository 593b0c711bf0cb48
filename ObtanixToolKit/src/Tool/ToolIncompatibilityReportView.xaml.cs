/*
 * Code-behind for a CustomWindow whose constructor only loads its XAML-defined content.
 */
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    public partial class ToolIncompatibilityReportView : CustomWindow
    {
        public ToolIncompatibilityReportView()
        {
            InitializeComponent();
        }
    }
}
