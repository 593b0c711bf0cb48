using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// Makes the ToolKit's main view model with the MainView window as its view.
	/// </summary>
	public class MainViewModelBuilder : IMainViewModelBuilder
	{
		public MainViewModel GetMainViewModel(IServiceContainer serviceContainer, string productName, Action<object> toolDocumentOpened, Action toolDocumentClosed, string startupFileName, ISynchronizeInvoke synchronizer)
		{
			var mainView = new MainView();
			var mainViewModel = new ToolKitMainViewModel(serviceContainer, productName, startupFileName, mainView, toolDocumentOpened, toolDocumentClosed, synchronizer);
			mainView.DataContext = mainViewModel;
			return mainViewModel;
		}
	}
}
