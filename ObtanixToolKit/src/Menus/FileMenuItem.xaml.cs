using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Properties;
using MenuItem=System.Windows.Controls.MenuItem;

namespace Obtanix.ToolKit.Menus
{
    /// <summary>
    /// Interaction logic for FileMenuItem.xaml
    /// </summary>
    public partial class FileMenuItem : MenuItem
    {
        /// <summary>
        /// Initializes a new instance of the FileMenuItem class.
        /// </summary>
        public FileMenuItem()
        {
            // This only loads the XAML markup; the item has no other setup.
            InitializeComponent();
        }
    }
}
