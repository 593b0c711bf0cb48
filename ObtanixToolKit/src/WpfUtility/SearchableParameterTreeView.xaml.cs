using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit.WpfUtility
{
	/// <summary>
	/// View of a SearchableParameterTreeViewModel (its DataContext): a search box over the parameter tree.
	/// </summary>
	public partial class SearchableParameterTreeView : UserControl
	{
		public SearchableParameterTreeView()
		{
			InitializeComponent();
			_searchBox.SearchCommand = new RelayCommand(parameter => ViewModel?.Search());
			_searchBox.ClearTextCommand = new RelayCommand(parameter => ViewModel?.ClearSearchCriteria());
		}

		private SearchableParameterTreeViewModel ViewModel
		{
			get { return DataContext as SearchableParameterTreeViewModel; }
		}

		private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			var node = e.NewValue as Design.ParameterTree.TreeNode;
			if (node != null)
				node.IsSelected = true;
		}
	}
}
