using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.Security
{
	/// <summary>
	/// Password entry whose Password can be bound; a "Show" box reveals the typed characters.
	/// </summary>
	public class RevealingPasswordBox : UserControl
	{
		public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
			"Password", typeof(string), typeof(RevealingPasswordBox),
			new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

		private readonly PasswordBox _passwordBox = new PasswordBox();
		private readonly TextBox _textBox = new TextBox { Visibility = Visibility.Collapsed };
		private readonly CheckBox _reveal = new CheckBox { Content = "Show", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };

		public RevealingPasswordBox()
		{
			Focusable = true;
			var grid = new Grid();
			grid.ColumnDefinitions.Add(new ColumnDefinition());
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.Children.Add(_passwordBox);
			grid.Children.Add(_textBox);
			Grid.SetColumn(_reveal, 1);
			grid.Children.Add(_reveal);
			Content = grid;

			_passwordBox.PasswordChanged += (sender, e) => Password = _passwordBox.Password;
			_textBox.TextChanged += (sender, e) => Password = _textBox.Text;
			_reveal.Checked += (sender, e) => Reveal(true);
			_reveal.Unchecked += (sender, e) => Reveal(false);
		}

		public string Password
		{
			get { return (string)GetValue(PasswordProperty); }
			set { SetValue(PasswordProperty, value); }
		}

		public void SelectAll()
		{
			if (_reveal.IsChecked == true)
				_textBox.SelectAll();
			else
				_passwordBox.SelectAll();
		}

		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			if (ReferenceEquals(e.NewFocus, this))
				Keyboard.Focus(_reveal.IsChecked == true ? (IInputElement)_textBox : _passwordBox);
		}

		private void Reveal(bool reveal)
		{
			_textBox.Visibility = reveal ? Visibility.Visible : Visibility.Collapsed;
			_passwordBox.Visibility = reveal ? Visibility.Collapsed : Visibility.Visible;
		}

		private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var box = (RevealingPasswordBox)d;
			var password = (string)e.NewValue ?? string.Empty;
			if (box._passwordBox.Password != password)
				box._passwordBox.Password = password;
			if (box._textBox.Text != password)
				box._textBox.Text = password;
		}
	}
}
