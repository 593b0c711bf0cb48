using System.Windows;
using System.Windows.Forms;

namespace Obtanix.ToolKit.WpfUtility
{
	/// <summary>
	/// Windows Forms host of one WPF view, whose DataContext is set to the given view model.
	/// </summary>
	public class ElementHost : System.Windows.Forms.Integration.ElementHost
	{
		public ElementHost()
		{
			HandleEnterKeyPress = true;
		}

		public ElementHost(FrameworkElement view) : this()
		{
			Child = view;
		}

		public ElementHost(FrameworkElement view, object viewModel) : this(view)
		{
			view.DataContext = viewModel;
		}

		/// <summary>
		/// True when Enter is handled by the host (as a dialog key); false hands it to the hosted view.
		/// </summary>
		public bool HandleEnterKeyPress { get; set; }

		protected override bool IsInputKey(Keys keyData)
		{
			if (keyData == Keys.Enter)
				return !HandleEnterKeyPress;
			return base.IsInputKey(keyData);
		}
	}
}
