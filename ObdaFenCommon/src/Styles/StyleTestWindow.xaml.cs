using System.Windows;
using System.Windows.Controls;

namespace ObdaFen.Common.Styles
{
	/// <summary>
	/// Interaction logic for StyleTestWindow.xaml
	/// </summary>
	public partial class StyleTestWindow : Window
	{
		/// <summary>
		/// Has no logic beyond loading its XAML.
		/// </summary>
		public StyleTestWindow()
		{
			InitializeComponent();		
		}
	}

}
