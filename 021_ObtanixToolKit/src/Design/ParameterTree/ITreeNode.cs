namespace Obtanix.ToolKit.Design.ParameterTree
{
	public interface ITreeNode
	{
		ToolKitToolboxItem CreateDefaultToolboxItem(Tool.ToolDocument toolDocument,
                                                  Tool.BaseView view,
		                                            System.IServiceProvider serviceProvider);
       
		ToolKitToolboxItem[] CreateToolboxItems(Tool.ToolDocument toolDocument,
                                              Tool.BaseView view,
		                                          System.IServiceProvider serviceProvider);
	}
}
