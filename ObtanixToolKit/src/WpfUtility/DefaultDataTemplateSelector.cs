using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.WpfUtility
{
	/// <summary>Selects the one given template for every item.</summary>
	public class DefaultDataTemplateSelector : DataTemplateSelector
	{
		private readonly DataTemplate _template;

		public DefaultDataTemplateSelector(DataTemplate template)
		{
			_template = template;
		}

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			return _template;
		}
	}
}
