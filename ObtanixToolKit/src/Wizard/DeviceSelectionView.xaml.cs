// The wizard panel listing the devices found (DeviceSelector.DeviceViewModels); a double click commits the choice.
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.Wizard
{
    public partial class DeviceSelectionView : UserControl
    {
        public DeviceSelectionView()
        {
            InitializeComponent();
        }

        private void DeviceDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = ((ListViewItem)sender).DataContext as DeviceViewModel;
            if (viewModel != null && viewModel.CanDeviceSelectionCommitted())
                viewModel.DeviceSelectionCommitted();
        }
    }
}
