namespace Obtanix.ToolKit.SidSelection {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Obtanix.ToolKit.Tool;


    /// <summary>
    /// Interaction logic for OpenSidFileView.xaml
    /// </summary>
    public partial class SidSpecSelectorPropertiesView : UserControl {
        /// <summary>
        /// Double Click On an item in the view event
        /// </summary>
        public event Action SidSpecSelected;

        /// <summary>
        /// Constructor has standard WPF required components.  Has no logic, see view model.
        /// </summary>
        public SidSpecSelectorPropertiesView() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Event handler for DoubleClick on the ListView Item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // A double click only counts when the row holds an item, so blank rows do not close
            // the dialog.
            if (((ListViewItem)sender).Content != null && null != this.SidSpecSelected) {
                this.SidSpecSelected();
            }
        }
    }
}
