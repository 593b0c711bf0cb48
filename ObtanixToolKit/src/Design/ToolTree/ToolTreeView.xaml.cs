/*
 * Code-behind that scrolls a tree item into view when it reports a selection change, and marks the
 * routed event handled so enclosing items do not react too.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.Design.ToolTree
{
	public partial class ToolTreeView
	{
		public ToolTreeView()
		{
			InitializeComponent();
		}

		private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
		{
			TreeViewItem item = sender as TreeViewItem;
			if (null != item)
			{
				item.BringIntoView();
				e.Handled = true;
			}
		}
	}
}
