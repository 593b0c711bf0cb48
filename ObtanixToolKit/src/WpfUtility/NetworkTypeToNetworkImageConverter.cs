/*
 * A one-way binding converter that turns a network object into its icon by looking up the object's
 * runtime type in a static table of four bitmaps. Converting back is not supported.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media.Imaging;

    using Obtanix.Can;
    using Obtanix.Servlink;
    using Obtanix.Tcp;

    public class NetworkTypeToNetworkImageConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The bitmaps are built once, when the type is initialised, and are shared by every
        /// converter instance. Keys are exact types, so each network class needs its own entry.
        /// </summary>
        public static Dictionary<Type, BitmapImage> NetworkImageMap = new Dictionary<Type, BitmapImage>()
        {
            { typeof(Obtanix.Servlink.Serial.ServlinkSerialNetwork), new BitmapImage(new Uri("../Images/Connect.png", UriKind.RelativeOrAbsolute)) },
            { typeof(TcpNetwork), new BitmapImage(new Uri("../Images/NetworkConnection.png", UriKind.RelativeOrAbsolute)) },
            { typeof(Obtanix.Servlink.Serial.TelephoneNetwork), new BitmapImage(new Uri("../Images/Modem.png", UriKind.RelativeOrAbsolute)) },
            { typeof(Obtanix.Can.CanNetwork), new BitmapImage(new Uri("../Images/CANOpenNetwork.png", UriKind.RelativeOrAbsolute)) },
        };

        #region IValueConverter Members
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // The indexer matches only the exact runtime type. A subclass of a listed network, or
            // any unlisted type, throws KeyNotFoundException instead of returning null.
            return NetworkImageMap[value.GetType()];
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The image cannot be mapped back to a network, so the converter is usable only in
            // one-way bindings.
            throw new NotSupportedException();
        }
        #endregion
    }
}
