/*
 * A color-picker control that serves as its own data context and implements ISystemColorSelector.
 * Hovering a palette button, the transparent item or the system color writes CurrentColor as a
 * preview, and leaving a button restores SelectedColor. Commits through the command, the
 * transparent item, the system color, the close button or an accepted dialog end in
 * SignalColorSelected, which records whether the system color was chosen and raises ColorSelected.
 * A random pick sets SelectedColor without signalling and is added to the recent list at Dispose.
 * Recent colors are kept as color strings in ApplicationProperties.Singleton.RecentColors, padded
 * to ten with Transparent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using ColorPickerControl;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.WpfUtility.ColorPicker
{
    public partial class ThemedColorPicker : UserControl, IDisposable, ISystemColorSelector
    {
        /// <summary>
        /// The command parameter is a color string that ColorConverter parses, such as "#FFFF0000"
        /// for opaque red.
        /// </summary>
        public static RoutedUICommand SelectColorCommand             = new RoutedUICommand("SelectColorCommand", "SelectColorCommand", typeof(ThemedColorPicker));

        public static DependencyProperty SystemColorProperty         = DependencyProperty.Register("SystemColor"   , typeof(SerializableColor)             , typeof(ThemedColorPicker), new PropertyMetadata(null));
        public static DependencyProperty SelectedColorProperty       = DependencyProperty.Register("SelectedColor" , typeof(Color)                           , typeof(ThemedColorPicker), new PropertyMetadata(Colors.Black));
        public static DependencyProperty CurrentColorProperty        = DependencyProperty.Register("CurrentColor"  , typeof(Color)                           , typeof(ThemedColorPicker), new PropertyMetadata(Colors.Black));
        /// <summary>
        /// This default list is built once, when the type initialises, and every instance shares
        /// it; the constructor gives each instance its own list.
        /// </summary>
        public static DependencyProperty RecentColorsProperty        = DependencyProperty.Register("RecentColors"  , typeof(ObservableCollection<string>)   , typeof(ThemedColorPicker), new PropertyMetadata(ThemedColorPicker.InitialRecentColors()));
        private const int RecentColorCount = 10;
        /// <summary>
        /// Set by Random_Clicked and cleared by the dialog, transparent and system color picks;
        /// Dispose reads it to decide whether the random color goes into the recent list.
        /// </summary>
        private bool _isRandomColorSelected = false;
        /// <summary>
        /// Rewritten on every SignalColorSelected call and exposed through IsSystemColorSelected.
        /// </summary>
        private bool _isSystemColorSelected = false;

        /// <summary>
        /// Raised with SelectedColor whenever a choice is committed through SignalColorSelected.
        /// </summary>
        public event Action<Color>        ColorSelected;
        public event Action<Color> CurrentColorChanged;

        public ThemedColorPicker()
        {
            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
            InitializeComponent();
            RecentColors = InitialRecentColors();
            // Replaces the null metadata default so that the SystemColor.WpfColor reads in the
            // hover and click handlers have a value.
            SystemColor = SerializableColor.Transparent;
            this.CommandBindings.Add(new CommandBinding(ThemedColorPicker.SelectColorCommand, SelectColorCommandExecute));
        }

        /// <summary>
        /// Disposing commits only a random pick that is still active, because Random_Clicked never
        /// updates the recent list itself.
        /// </summary>
        public void Dispose()
        {
            if( _isRandomColorSelected)
            {
                UpdateRecentColorList(SelectedColor);
            }
        }

        public bool      IsSystemColorSelected
        {
            get
            {
                return _isSystemColorSelected;
            }
        }
        public SerializableColor SystemColor
        {
            get
            {
                return (SerializableColor)this.GetValue(SystemColorProperty);
            }
            set
            {
                this.SetValue(SystemColorProperty, value);
            }
        }

        public Color SelectedColor
        {
            get
            {
                return (Color)this.GetValue(SelectedColorProperty);
            }
            set
            {
                this.SetValue(SelectedColorProperty, value);
            }
        }

        public Color CurrentColor
        {
            get
            {
                return (Color)this.GetValue(CurrentColorProperty);
            }
            set
            {
                this.SetValue(CurrentColorProperty, value);
                // The event fires only from this CLR wrapper; a binding that writes
                // CurrentColorProperty directly, like the dialog's two-way binding, does not raise
                // it.
                if (CurrentColorChanged != null)
                {
                    CurrentColorChanged(value);
                }
            }
        }

        public ObservableCollection<string> RecentColors
        {
            get
            {
                return (ObservableCollection<string>)this.GetValue(RecentColorsProperty);
            }
            private set
            {
                this.SetValue(RecentColorsProperty, value);
            }
        }

        void SelectColorCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedColor = (Color)ColorConverter.ConvertFromString(e.Parameter.ToString());
            SignalColorSelected(false);
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            // Senders that are not Buttons are ignored; a Button's CommandParameter must hold a
            // parseable color string.
            if (sender is Button == false) return;
            Button button = (Button)sender;
            this.CurrentColor = (Color)ColorConverter.ConvertFromString(button.CommandParameter.ToString());
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            this.CurrentColor = SelectedColor;
        }

        private void MoreColorsClicked(object sender, RoutedEventArgs e)
        {
            var dialog = new ColorPickerDialog();
            dialog.Owner = GetParentWindow();
            dialog.WindowStyle = WindowStyle.SingleBorderWindow;
            dialog.ShowInTaskbar = false;
            dialog.Padding = new Thickness(0);
            dialog.Margin = new Thickness(0);
            dialog.WindowState = WindowState.Normal;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.SizeToContent = SizeToContent.Height;
            dialog.StartingColor = this.SelectedColor;
            // With the dialog's data context set to this control, the two-way binding below joins
            // the dialog's CurrentColor to this control's CurrentColor, so the dialog's live color
            // appears in the preview.
            dialog.DataContext = this;
            var currentColorBinding = new Binding(ThemedColorPicker.CurrentColorProperty.Name);
            currentColorBinding.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(dialog, ColorPickerDialog.CurrentColorProperty, currentColorBinding);
            WindowCustomizer.SetCanMaximize(dialog, false);
            WindowCustomizer.SetCanMinimize(dialog, false);
            var dialogResult = dialog.ShowDialog();
            // Only an explicit true result commits the choice; cancelling or closing the dialog
            // leaves SelectedColor as it was.
            if (dialogResult != null && dialogResult == true)
            {
                _isRandomColorSelected = false;
                this.SelectedColor = dialog.SelectedColor;
                UpdateRecentColorList(SelectedColor);
                SignalColorSelected(false);
            }
        }

        private void Transparent_MouseEnter(object sender, MouseEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            this.CurrentColor = (Color)ColorConverter.ConvertFromString(item.CommandParameter.ToString());
        }

        private void Transparent_Clicked(object sender, RoutedEventArgs e)
        {
            _isRandomColorSelected = false;
            this.SelectedColor = (Color)ColorConverter.ConvertFromString(((MenuItem)e.Source).CommandParameter.ToString());
            SignalColorSelected(false);
        }

        private void Random_Clicked(object sender, RoutedEventArgs e)
        {
            // Previews and selects the random color at once but raises no ColorSelected and leaves
            // the recent list alone until Dispose.
            this.CurrentColor = SerializableColor.GetRandomColor(new List<ColorRatio>(), 50, new SerializableColor()).WpfColor;
            this.SelectedColor = CurrentColor;
            _isRandomColorSelected = true;
        }

        private void SystemColor_MouseEnter(object sender, MouseEventArgs e)
        {
            this.CurrentColor = SystemColor.WpfColor;
        }

        private void SystemColor_Clicked(object sender, RoutedEventArgs e)
        {
            _isRandomColorSelected = false;
            this.SelectedColor = SystemColor.WpfColor;
            // This is the only commit path that passes true, so IsSystemColorSelected reports the
            // system color.
            SignalColorSelected(true);
        }

        /// <summary>
        /// Copies the stored strings in order and pads them with Transparent up to ten, so three
        /// stored colors give three entries followed by seven transparent ones; a longer stored
        /// list is not trimmed.
        /// </summary>
        private static ObservableCollection<string> InitialRecentColors()
        {
            var recentColors = new ObservableCollection<string>();
            string[] list = ApplicationProperties.Singleton.RecentColors;

            for( int i = 0; i < list.Length; i++)
            {
                recentColors.Add(list[i]);
            }
            while (recentColors.Count < RecentColorCount)
            {
                recentColors.Add(Colors.Transparent.ToString());
            }
            return recentColors;
        }

        /// <summary>
        /// Moves the color to the front of the stored list and drops any earlier copies of it, so
        /// stored [blue, red, green] with red chosen becomes [red, blue, green] plus transparent
        /// padding. Fully transparent colors return at once, so the padding entries never get
        /// promoted.
        /// </summary>
        private void UpdateRecentColorList(Color color)
        {
            if( color.A == 0)
            {
                return;
            }
            var recentColors = new ObservableCollection<string>();
            var originalRecentColors = ApplicationProperties.Singleton.RecentColors;
            for (int i = 0; i < originalRecentColors.Length; i++)
            {
                // Each stored string is parsed again and compared by value against the chosen
                // color.
                if (color.Equals(ColorConverter.ConvertFromString(originalRecentColors[i])) == false)
                {
                    recentColors.Add(originalRecentColors[i]);
                }
            }
            recentColors.Insert(0, color.ToString());
            while (recentColors.Count < RecentColorCount)
            {
                recentColors.Add(Colors.Transparent.ToString());
            }
            // Trimming removes entries past index nine, so the oldest colors fall off the end.
            while (recentColors.Count > RecentColorCount)
            {
                recentColors.RemoveAt(RecentColorCount);
            }

            var recentColorArray = new string[this.RecentColors.Count];
            recentColors.CopyTo(recentColorArray, 0);
            // The singleton is written first, and then the property gets a new collection, so
            // bindings see a new list instead of edits to the old one.
            ApplicationProperties.Singleton.RecentColors = recentColorArray;
            this.RecentColors = recentColors;
        }

        private void SignalColorSelected(bool isSystemColorSelcted)
        {
            // The flag is set before the event fires, so handlers that read IsSystemColorSelected
            // see the current choice.
            _isSystemColorSelected = isSystemColorSelcted;
            if (ColorSelected != null)
            {
                ColorSelected(SelectedColor);
            }
        }

        private Window GetParentWindow()
        {
            var parentWindow = Window.GetWindow(this);
            // Window.GetWindow returns null when the control is not inside a window; the main
            // window then owns the dialog.
            return parentWindow == null ? Application.Current.MainWindow : parentWindow;
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing re-signals the current SelectedColor as a non-system choice and leaves it
            // unchanged.
            SignalColorSelected(false);
        }
    }
}
