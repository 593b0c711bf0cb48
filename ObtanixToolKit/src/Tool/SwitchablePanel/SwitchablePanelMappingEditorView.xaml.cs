using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
	/// <summary>
	/// Interaction logic for SwitchablePanelMappingEditorView.xaml
	/// </summary>
	public partial class SwitchablePanelMappingEditorView : CustomWindow
	{
	    /// <summary>
	    /// Content comes from the XAML part; OK closes the dialog as approved.
	    /// </summary>
	    public SwitchablePanelMappingEditorView()
		{
			this.InitializeComponent();
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
