/*
 * Turns a settings-conversion message type into an image for a one-way WPF binding. The converter
 * parameter chooses between images built in code from SystemIcons and the application resources
 * ErrorIcon and WarningIcon.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Wizard
{
    internal class MessageTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToBoolean gives false for a null parameter, so application resources are
            // used. A parameter of "True" selects the code-built icons.
            bool useCodeImage = System.Convert.ToBoolean(parameter);

            switch ((SettingsConversionMessagesViewModel.MessageType)value)
            {
                case SettingsConversionMessagesViewModel.MessageType.Error:
                    if (useCodeImage)
                        return SystemIcons.Error;
                    else
                        return Application.Current.FindResource("ErrorIcon");
                case SettingsConversionMessagesViewModel.MessageType.Warning:
                    if (useCodeImage)
                        return SystemIcons.Warning;
                    else
                        return Application.Current.FindResource("WarningIcon");
                // Information always uses the code-built icon, whatever the parameter says.
                case SettingsConversionMessagesViewModel.MessageType.Information:
                    return SystemIcons.Information;
                // Any other message type gives null, so no image is shown.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back is not supported, and this always returns null.
            return null;
        }
    }
}
