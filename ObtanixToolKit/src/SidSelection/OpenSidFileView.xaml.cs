namespace Obtanix.ToolKit.SidSelection {
    using System.Windows;


    /// <summary>
    /// Interaction logic for SidSpecSelectorView.xaml
    /// </summary>
    public partial class SidSpecSelectorView : Obtanix.ToolKit.WpfUtility.CustomWindow {
        /// <summary>
        /// Constructor
        /// </summary>
        public SidSpecSelectorView() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Event Handler for OK Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult also closes the modal window.
            this.DialogResult = true;
        }

        /// <summary>
        /// Event Handler for empty parameter SidSpecSelected delegate 
        /// </summary>
        private void SidSpecSelectorPropertiesView_SidSpecSelected() {
            // A double click on an entry closes the dialog the same way OK does.
            this.DialogResult = true;
        }
    }
}
