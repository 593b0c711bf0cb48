/*
 * Code-behind that only loads the panel's XAML through InitializeComponent.
 */
namespace Obtanix.ToolKit.Communications
{
	using System.Windows.Controls;

	public partial class CurrentCommunicationsPanelView: UserControl
	{
    public CurrentCommunicationsPanelView()
		{
			this.InitializeComponent();
		}
	}
}
