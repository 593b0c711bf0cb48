/*
 * Code-behind for the page visibility editor window: clicking OK sets DialogResult to true, which
 * closes a window opened with ShowDialog and reports the dialog as approved.
 */
using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Interaction logic for PageVisibilityConfigurationEditorView.xaml
    /// </summary>
    public partial class PageVisibilityConfigurationEditorView : CustomWindow
    {
        #region Public Interface

        /// <summary>
        /// Constructor
        /// </summary>
        public PageVisibilityConfigurationEditorView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        #endregion
    }
}
