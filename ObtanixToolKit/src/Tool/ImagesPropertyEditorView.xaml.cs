/*
 * Dialog code-behind whose OK handler sets DialogResult to true, which closes a WPF window opened
 * with ShowDialog.
 */
namespace Obtanix.ToolKit.Tool
{
	using WpfUtility;

	/// <summary>
	/// Interaction logic for ImagesPropertyEditorView.xaml
	/// </summary>
	public partial class ImagesPropertyEditorView
	{
		public ImagesPropertyEditorView()
		{
			InitializeComponent();
		}

		private void OkClick(object sender, System.Windows.RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
