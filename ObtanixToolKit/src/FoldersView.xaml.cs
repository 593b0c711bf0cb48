/*
 * Code-behind for a modal dialog window built on CustomWindow.
 */
using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    public partial class FoldersView : CustomWindow
    {
        public FoldersView()
        {
            InitializeComponent();
        }

        #region Event Handlers

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        #endregion Event Handlers
    }
}
