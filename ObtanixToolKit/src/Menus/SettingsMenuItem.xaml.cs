using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Properties;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// Interaction logic for SettingsMenuItem.xaml
    /// </summary>
    public partial class SettingsMenuItem : MenuItem
    {
        /// <summary>
        /// Initializes a new instance of the SettingsMenuItem class.
        /// </summary>
        public SettingsMenuItem()
        {
            InitializeComponent();
        }

    }
}
