/*
 * Code-behind for the settings file properties window; it only loads its XAML.
 */
using System.Windows;

namespace Obtanix.ToolKit.Settings
{
    public partial class SettingsFilePropertiesView : WpfUtility.CustomWindow
    {
        // Constructors
        public SettingsFilePropertiesView()
        {
            InitializeComponent();
        }
    }
}
