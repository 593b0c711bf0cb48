/*
 * Code-behind for the load message properties user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Obtanix.ToolKit.Settings
{
	/// <summary>
	/// Interaction logic for PartialSettingsFileLoadMessagePropertiesPanel.xaml
	/// </summary>
	public partial class PartialSettingsFileLoadMessagePropertiesPanel : UserControl
	{
		public PartialSettingsFileLoadMessagePropertiesPanel()
		{
			this.InitializeComponent();
		}
	}
}
