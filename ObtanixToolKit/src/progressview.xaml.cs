/*
 * Code-behind for the progress window; its layout comes from XAML.
 */
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    public partial class ProgressView : CustomWindow
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
