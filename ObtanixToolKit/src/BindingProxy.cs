using System.Windows;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// A resource that carries a binding's value (Data) to places outside the visual tree, such as
	/// styles and menus, which can then bind to it through StaticResource.
	/// </summary>
	public class BindingProxy : Freezable
	{
		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		protected override Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}
	}
}
