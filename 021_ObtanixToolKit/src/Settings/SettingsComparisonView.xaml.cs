using System.Windows;
using System.Windows.Controls;
using Obtanix.Settings;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Interaction logic for SettingsComparisonView.xaml
    /// </summary>
    public partial class SettingsComparisonView : CustomWindow
    {
        /// <summary>
        /// The XAML declares only an empty grid for this window.
        /// </summary>
        public SettingsComparisonView()
        {
            InitializeComponent();
        }
    }
}
