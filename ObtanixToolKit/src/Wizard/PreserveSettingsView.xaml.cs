// The wizard panel where the user chooses to preserve the device settings (PreserveSettingsViewModel).
using System.Windows.Controls;

namespace Obtanix.ToolKit.Wizard
{
    public partial class PreserveSettingsView : UserControl
    {
        public PreserveSettingsView()
        {
            InitializeComponent();
        }
    }
}
