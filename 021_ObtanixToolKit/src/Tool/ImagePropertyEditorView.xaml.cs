namespace Obtanix.ToolKit.Tool
{
	using System.Windows.Controls;
	using System.Windows.Input;
	using WpfUtility;

	/// <summary>
	///   Interaction logic for ImagePropertyEditorView.xaml
	/// </summary>
	public partial class ImagePropertyEditorView
	{
		public ImagePropertyEditorView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gives the list keyboard focus on any mouse click inside it.
		/// </summary>
		private void ListView_MouseDown(object sender, MouseButtonEventArgs e)
		{
			((System.Windows.Controls.ListView)sender).Focus();
		}

		private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Closes without a selection; the Cancel button also reacts to Escape.
			Close();
		}
	}
}
