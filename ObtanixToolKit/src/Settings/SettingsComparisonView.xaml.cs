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
        /// The XAML shows the value differences, with View and Export, and the name differences panel.
        /// </summary>
        public SettingsComparisonView()
        {
            InitializeComponent();
        }
    }
}
