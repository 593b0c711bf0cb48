// The wizard panel that shows a ProgressViewModel's messages and progress bar.
using System.Windows.Controls;

namespace Obtanix.ToolKit.Wizard
{
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
