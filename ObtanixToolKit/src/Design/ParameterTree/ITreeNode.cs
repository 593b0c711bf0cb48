/*
 * Declares how a tree node builds toolbox items for a tool document and view: either one default
 * item or an array of items, both from the same three inputs.
 */
namespace Obtanix.ToolKit.Design.ParameterTree
{
	public interface ITreeNode
	{
		/// <summary>
		/// Returns a single item; the array form below shares its parameters.
		/// </summary>
		ToolKitToolboxItem CreateDefaultToolboxItem(Tool.ToolDocument toolDocument,
                                                  ToolGraph.BaseView view,
		                                            System.IServiceProvider serviceProvider);
       
		ToolKitToolboxItem[] CreateToolboxItems(Tool.ToolDocument toolDocument,
                                              ToolGraph.BaseView view,
		                                          System.IServiceProvider serviceProvider);
	}
}
