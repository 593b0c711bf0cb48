using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Obtanix.ToolKit.WpfUtility
{
	/// <summary>
	/// Shows the ToolKit help file (ToolKit.chm beside the program).
	/// </summary>
	public static class HelpProvider
	{
		public static string HelpFileName
		{
			get { return Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "ToolKit.chm"); }
		}

		public static void ShowHelpTableOfContents()
		{
			Help.ShowHelp(null, HelpFileName, HelpNavigator.TableOfContents);
		}
	}
}
