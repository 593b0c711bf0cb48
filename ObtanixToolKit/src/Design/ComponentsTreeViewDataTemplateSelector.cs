using System.Windows;
using System.Windows.Controls;
using Obtanix.ToolKit.Design.ParameterTree;

namespace Obtanix.ToolKit.Design
{
	/// <summary>Templates of the components parameter tree: one for folders (nodes with children), one for parameters.</summary>
	public class ComponentsTreeViewDataTemplateSelector : DataTemplateSelector
	{
		private readonly DataTemplate _folderTemplate;
		private readonly DataTemplate _leafTemplate;

		public ComponentsTreeViewDataTemplateSelector(DataTemplate folderTemplate, DataTemplate leafTemplate)
		{
			_folderTemplate = folderTemplate;
			_leafTemplate = leafTemplate;
		}

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var node = item as TreeNode;
			return node != null && node.ChildCount > 0 ? _folderTemplate : _leafTemplate;
		}
	}
}
