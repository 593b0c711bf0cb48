/*
 * Code-behind for a WPF user control whose constructor only loads the content defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Wizard
{
    public partial class SettingsConversionMessagesView : UserControl
    {
        public SettingsConversionMessagesView()
        {
            InitializeComponent();
        }
    }
}
