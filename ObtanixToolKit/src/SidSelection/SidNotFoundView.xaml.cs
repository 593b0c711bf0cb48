namespace Obtanix.ToolKit.SidSelection {
    using Obtanix.ToolKit.WpfUtility;


    /// <summary>
    /// Interaction logic for SidNotFoundView.xaml
    /// </summary>
    public partial class SidNotFoundView : CustomWindow {
        public SidNotFoundView() {
            this.InitializeComponent();
        }
        /// <summary>
        /// This lets a view model close the dialog with a result without touching the window
        /// directly.
        /// </summary>
        public void SetDialogResult(bool result) {
            this.DialogResult = result;
        }

        private void BrowseClick(object sender, System.Windows.RoutedEventArgs e) {
            // A SID file chosen through Browse closes the dialog as approved.
            var viewModel = this.DataContext as SidNotFoundViewModel;
            if (viewModel != null) {
                viewModel.Browse();
            }
        }
    }
}
