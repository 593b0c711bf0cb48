/*
 * A converter that turns a data-log state into a WPF image. The Error and NotAuthorized states
 * each take a bitmap from the project resources and convert it through SerializableImage into a
 * BitmapSource. Every other state, and any value of another type, gives null, meaning no image is
 * shown.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    using Obtanix.ToolKit.ImageRepresentations;
    using Obtanix.ToolKit.Tool.Trending.DataLogging;

    public class ParameterValueLogStateToImageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The check compares the exact runtime type, so values that are not log states return
            // null rather than failing the cast below.
            if (value.GetType() != typeof(ToolKit.Tool.Trending.DataLogging.ParameterValueLog.ParameterValueLogState))
            {
                return null;
            }

            ToolKit.Tool.Trending.DataLogging.ParameterValueLog.ParameterValueLogState state = (ToolKit.Tool.Trending.DataLogging.ParameterValueLog.ParameterValueLogState)value;
            if (state == ToolKit.Tool.Trending.DataLogging.ParameterValueLog.ParameterValueLogState.Error)
            {
                // The Error state uses the Error bitmap. A new SerializableImage and BitmapSource
                // are built on every conversion, and nothing is cached.
                System.Drawing.Bitmap bmpError = ToolKit.Properties.Resources.Error;
                return new SerializableImage(bmpError).AsBitmapSource;
            }
            else if (state == ToolKit.Tool.Trending.DataLogging.ParameterValueLog.ParameterValueLogState.NotAuthorized)
            {
                // The NotAuthorized state reuses the Lock bitmap.
                System.Drawing.Bitmap bmpNotAuthorized = ToolKit.Properties.Resources.Lock;
                return new SerializableImage(bmpNotAuthorized).AsBitmapSource;
            }

            // All remaining states produce no image.
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The image cannot be mapped back to a state, so this always yields null.
            return null;
        }
    }
}
