/*
 * Widens a combo box to fit its drop-down. Once the control is loaded, the popup's content is
 * measured and its width becomes the box's MinWidth.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace Obtanix.ToolKit.WpfUtility
{
    public class AutoSizeComboBox : ComboBox
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Loaded += AutoSizeComboBox_Loaded;
        }

        void AutoSizeComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            var popupContent = (this.GetTemplateChild("PART_Popup") as Popup).Child as FrameworkElement;
            // Infinite bounds let the content report its natural width instead of one limited by
            // the popup's current size.
            popupContent.Measure(new Size(
                (double.PositiveInfinity),
                (double.PositiveInfinity)));

            this.MinWidth = popupContent.DesiredSize.Width;
        }
    }
}
