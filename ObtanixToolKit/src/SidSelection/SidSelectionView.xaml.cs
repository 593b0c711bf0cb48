// The wizard panel for a SidNotFoundViewModel: names the missing SID and lets the user browse for the file.
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.SidSelection
{
    public partial class SidSelectionView : UserControl
    {
        public SidSelectionView()
        {
            InitializeComponent();
        }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SidNotFoundViewModel;
            if (viewModel != null)
                viewModel.Browse();
        }
    }
}
