using System;
using System.Windows;
using System.Windows.Input;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.WpfUtility.Commands;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// Starts the ToolKit: builds the application object model, whose builder makes the main
	/// window and its view model, and runs the window until it closes.
	/// </summary>
	public class App : Application
	{
		[STAThread]
		public static void Main(string[] args)
		{
			// Every ToolKitCommands field gets its command before the main view refers to it.
			foreach (var field in typeof(ToolKitCommands).GetFields())
				field.SetValue(null, new RoutedCommand(field.Name, typeof(ToolKitCommands)));

			var app = new App();
			var toolKit = new ToolKitApplication(new MainViewModelBuilder(), args, new DispatcherISyncInvokeAdapter(app.Dispatcher));
			app.Exit += (sender, e) => toolKit.Close();
			app.Run(toolKit.MainViewModel.MainWindow);
		}
	}
}
