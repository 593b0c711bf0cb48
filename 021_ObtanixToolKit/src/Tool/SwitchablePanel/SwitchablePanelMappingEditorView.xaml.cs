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
	    /// All content and behaviour come from the XAML part.
	    /// </summary>
	    public SwitchablePanelMappingEditorView()
		{
			this.InitializeComponent();
		}
	}
}
