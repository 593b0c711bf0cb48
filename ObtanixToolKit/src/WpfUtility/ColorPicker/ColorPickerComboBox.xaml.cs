/*
 * User control whose drop-down popup, named in its XAML, opens below a toggle button with its
 * right edge lined up to the control's right edge. Setting IsDropDownOpen turns the toggle
 * button's hit testing off while open and back on when closed. When a color is picked,
 * OnColorSelected closes the drop-down and then passes SelectedColor to ColorSelected subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Obtanix.ToolKit.WpfUtility.ColorPicker
{
    public partial class ColorPickerComboBox : UserControl
    {
        /// <summary>
        /// Defaults to default(Color), with all four channels zero, which is fully transparent
        /// black.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPickerComboBox), new UIPropertyMetadata(default(Color)));
        public static DependencyProperty CurrentColorProperty = DependencyProperty.Register("CurrentColor", typeof(Color), typeof(ColorPickerComboBox), new PropertyMetadata(Colors.Black));
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ColorPickerComboBox), new UIPropertyMetadata(false, OnIsDropDownOpenChanged));

        public event Action<Color> ColorSelected;

        public ColorPickerComboBox()
        {
            InitializeComponent();
            // Set after InitializeComponent, because _popup exists only once the XAML has been
            // loaded.
            _popup.CustomPopupPlacementCallback = this.PlacePopup;
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public Color CurrentColor
        {
            get { return (Color)GetValue(CurrentColorProperty); }
            set { SetValue(CurrentColorProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPickerComboBox colorComboBox = d as ColorPickerComboBox;
            var newValue = (bool)e.NewValue;
            // The toggle button may still be null if the property changes before the XAML has
            // loaded; in that case no hit-test change is made.
            if (colorComboBox._toggleButton != null)
            {
                // Queued on the dispatcher instead of applied at once, so the toggle button stops
                // taking mouse hits only after the current input has been handled.
                colorComboBox.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    colorComboBox._toggleButton.IsHitTestVisible = !(newValue);
                }));
            }
        }

        private void OnColorSelected(Color color)
        {
            this.IsDropDownOpen = false;

            if (ColorSelected != null)
            {
                this.ColorSelected(this.SelectedColor);
            }
        }

        /// <summary>
        /// Custom popup placement logic for WPF, allows for custom positioning of popups for comboboxes
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement[] placements = new CustomPopupPlacement[1];

            // Coordinates are relative to the target's top-left corner: a 120 by 24 target and a
            // 200 wide popup give (-80, 24), which puts the popup just below the target with both
            // right edges aligned.
            placements[0].Point = new Point(targetSize.Width - popupSize.Width, targetSize.Height);

            placements[0].PrimaryAxis = PopupPrimaryAxis.Horizontal;
            return placements;
        }
    }
}
