/*
 * A converter that picks the items panel for a list from a ListViewThumbnailSize, so that changing
 * the thumbnail size switches the layout. Each call builds a new ItemsPanelTemplate in code
 * through FrameworkElementFactory. Values outside the three sizes give null.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    using System;
    using System.Windows.Controls;

    using Obtanix.ToolKit.Tool;

    class ThumbnailSizeToItemsPanelConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.FrameworkElementFactory factory = null;

            // The value must be a boxed ListViewThumbnailSize, or this unboxing throws.
            switch ((ListViewThumbnailSize)value)
            {
                case ListViewThumbnailSize.Medium:
                    // For Medium, a horizontal WrapPanel lays items out in rows that wrap to fit
                    // the available width.
                    factory = new System.Windows.FrameworkElementFactory(typeof(WrapPanel));
                    factory.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal);
                    return new ItemsPanelTemplate { VisualTree = factory };

                case ListViewThumbnailSize.Small:
                    // For Small, a vertical StackPanel places one item per row.
                    factory = new System.Windows.FrameworkElementFactory(typeof(StackPanel));
                    factory.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);
                    return new ItemsPanelTemplate { VisualTree = factory };

                case ListViewThumbnailSize.Large:
                    // For Large, the StackPanel keeps its default vertical orientation and is
                    // centered horizontally within the list.
                    factory = new System.Windows.FrameworkElementFactory(typeof(StackPanel));
                    factory.SetValue(StackPanel.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
                    return new ItemsPanelTemplate { VisualTree = factory };
            }

            // Any undefined enum value gets no template.
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A panel template cannot be mapped back to a size, so this converter works only in
            // one-way bindings.
            throw new NotSupportedException();
        }
        #endregion
    }
}
