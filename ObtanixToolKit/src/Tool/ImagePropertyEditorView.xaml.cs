namespace Obtanix.ToolKit.Tool
{
	using System.Windows.Controls;
	using System.Windows.Input;
	using WpfUtility;
	using WpfUtility.Commands;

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

		/// <summary>
		/// Enter ends the rename keeping the typed name, Escape ends it keeping the old one: the image's
		/// RenameImageFinished is told which, then the typed name is handed to the image.
		/// </summary>
		private void RenameTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter && e.Key != Key.Escape)
				return;
			var textBox = (TextBox)sender;
			bool finished;
			CommandExecutionManager.TryExecuteCommand(textBox.DataContext, e.Key == Key.Escape, true, "RenameImageFinished", null, out finished);
			textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			e.Handled = true;
		}

		private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Closes without a selection; the Cancel button also reacts to Escape.
			Close();
		}
	}
}
