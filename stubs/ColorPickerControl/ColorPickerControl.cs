// Stand-in for the outside WPF colour picker library (namespace ColorPickerControl): ColorPickerDialog and
// WindowCustomizer, with only the members the ToolKit calls. The dialog takes a colour as text (#AARRGGBB or a name).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorPickerControl
{
    public class ColorPickerDialog : Window
    {
        public static readonly DependencyProperty CurrentColorProperty =
            DependencyProperty.Register("CurrentColor", typeof(Color), typeof(ColorPickerDialog), new PropertyMetadata(Colors.Black));

        private readonly TextBox _colorText = new TextBox { Margin = new Thickness(4) };

        public ColorPickerDialog()
        {
            Title = "Colors";
            Width = 260;
            var ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(4) };
            ok.Click += (sender, e) =>
            {
                try
                {
                    SelectedColor = (Color)ColorConverter.ConvertFromString(_colorText.Text);
                    CurrentColor = SelectedColor;
                    DialogResult = true;
                }
                catch (FormatException)
                {
                    _colorText.SelectAll();
                }
            };
            var cancel = new Button { Content = "Cancel", IsCancel = true, Margin = new Thickness(4) };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new StackPanel();
            panel.Children.Add(_colorText);
            panel.Children.Add(buttons);
            Content = panel;
        }

        public Color StartingColor
        {
            get { return SelectedColor; }
            set
            {
                SelectedColor = value;
                _colorText.Text = value.ToString();
            }
        }

        public Color SelectedColor { get; private set; }

        public Color CurrentColor
        {
            get { return (Color)GetValue(CurrentColorProperty); }
            set { SetValue(CurrentColorProperty, value); }
        }
    }

    public static class WindowCustomizer
    {
        public static void SetCanMaximize(Window window, bool value)
        {
            if (!value && window.ResizeMode != ResizeMode.NoResize)
                window.ResizeMode = ResizeMode.CanMinimize;
        }

        public static void SetCanMinimize(Window window, bool value)
        {
            if (!value && window.ResizeMode == ResizeMode.CanMinimize)
                window.ResizeMode = ResizeMode.NoResize;
        }
    }
}
