/*
 * Window for choosing devices to save values from; its save handler sets DialogResult to true,
 * which in WPF closes a window opened with ShowDialog and makes ShowDialog return true.
 */
using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// Interaction logic for SaveValuesDeviceSelectionView.xaml
    /// </summary>
    public partial class SaveValuesDeviceSelectionView : CustomWindow
    {
        #region Constructor
        public SaveValuesDeviceSelectionView()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void SaveValuesClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        #endregion
    }
}
