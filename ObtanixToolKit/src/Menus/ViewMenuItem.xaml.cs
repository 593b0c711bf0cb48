using System.Windows.Controls;

namespace Obtanix.ToolKit.Menus
{
	/// <summary>
	/// Interaction logic for ViewMenuItem.xaml
	/// </summary>
	public partial class ViewMenuItem : MenuItem
	{
		/// <summary>
		/// Builds the menu from its XAML, which declares no items of its own.
		/// </summary>
		public ViewMenuItem()
		{
			InitializeComponent();
		}
	}
}
