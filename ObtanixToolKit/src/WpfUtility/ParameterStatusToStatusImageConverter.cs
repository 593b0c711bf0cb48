/*
 * A converter that maps a ParameterStatus to an icon resource found in the application's
 * resources. The converter parameter picks between the normal icon set and the legacy one.
 * Statuses that need no icon produce null.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    using System;
    using System.Windows;

    using Obtanix.DataAccess;

    public class ParameterStatusToStatusImageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is read as a boolean. A missing parameter gives false, so the normal
            // icons are used, and the string "True" selects the legacy set.
            bool legacy = System.Convert.ToBoolean(parameter);

            // The value must be a boxed ParameterStatus; any other type fails this cast.
            ParameterStatus status = (ParameterStatus)value;
            switch (status)
            {
                // Both lock states share one icon. FindResource throws if the key is not defined
                // in the application's resources.
                case ParameterStatus.Locked:
                case ParameterStatus.CurrentlyLocked:
                    if (!legacy)
                    {
                        return Application.Current.FindResource("LockIcon");
                    }
                    else
                    {
                        return Application.Current.FindResource("LegacyLockIcon");
                    }

                // Invalid, unknown and outdated parameters are all shown with the same error icon.
                case ParameterStatus.Invalid:
                case ParameterStatus.UnknownParameter:
                case ParameterStatus.Outdated:
                    if (!legacy)
                    {
                        return Application.Current.FindResource("ErrorIcon");
                    }
                    else
                    {
                        return Application.Current.FindResource("LegacyErrorIcon");
                    }

                // There is a single disconnect icon, so the legacy flag has no effect here.
                case ParameterStatus.Disconnected:
                    return Application.Current.FindResource("DisconnectIcon");
            }

            // Any status not listed above, such as a normal one, gets no icon.
            return null;
        }

        /// <summary>
        /// The icon cannot be turned back into a status, so this always yields null.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
