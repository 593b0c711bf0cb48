using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// Factory for the application's root view model.
	/// </summary>
	public interface IMainViewModelBuilder
	{
		/// <summary>
		/// Creates and returns a new object of a class that is compatible with the 
		/// <see cref="MainViewModel"/> class (root view model of the application 
		/// startup architecture).
		/// </summary>
		/// <returns>
		/// Returns a reference to the newly created <see cref="MainViewModel"/> instance.
		/// </returns>
		MainViewModel GetMainViewModel(IServiceContainer serviceContainer, string productName, Action<object> toolDocumentOpened, Action toolDocumentClosed, string startupFileName, ISynchronizeInvoke synchronizer);
	}
}
