/*
 * Looks up message text and an image-list index for a parameter status from two static tables
 * keyed by the same status values.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Maps each parameter status to its message text and status image. A status missing from
    /// a table has nothing to say: it gets empty text and no image.
    /// </summary>
    internal class ParameterStatusTextImageMap
    {
        /// <summary>
        /// Not available and not connected are listed with empty text, so they read the same as a
        /// status missing from the table.
        /// </summary>
        private static readonly Dictionary<ParameterStatus, string> ErrorTextParamStatusMapping = new Dictionary<ParameterStatus, string> {
            { ParameterStatus.ParameterNotAvailable, string.Empty},
            { ParameterStatus.NotConnected, string.Empty},
            { ParameterStatus.ParameterNotFound, "This parameter could not be found."},
            { ParameterStatus.ReadAccessNotAllowed, "The current security level does not allow read access to this value."},
            { ParameterStatus.WriteAccessNotAllowed, "The current security level does not allow write access to this value."},
            { ParameterStatus.ValueUnavailable, "Value Unavailable"},
            { ParameterStatus.ParameterNotCompatibleWithView, "The parameter is not compatible with this component." }
        };

        internal static string GetText(ParameterStatus parameterStatus)
        {
            string text;
            // TryGetValue keeps an unlisted status from throwing KeyNotFoundException.
            return ErrorTextParamStatusMapping.TryGetValue(parameterStatus, out text) ? text : string.Empty;
        }

        /// <summary>
        /// Read and write restrictions share the Restricted image. Not connected gets the
        /// Disconnected image even though its text is empty, and not available maps to NoImage
        /// explicitly.
        /// </summary>
        private static readonly Dictionary<ParameterStatus, ComponentImageList.Images> ImageIndexMapping = new Dictionary<ParameterStatus, ComponentImageList.Images>
        {
            { ParameterStatus.ParameterNotAvailable, ComponentImageList.Images.NoImage},
            { ParameterStatus.NotConnected, ComponentImageList.Images.Disconnected},
            { ParameterStatus.ParameterNotFound, ComponentImageList.Images.Error},
            { ParameterStatus.ReadAccessNotAllowed, ComponentImageList.Images.Restricted},
            { ParameterStatus.WriteAccessNotAllowed, ComponentImageList.Images.Restricted},
            { ParameterStatus.ValueUnavailable, ComponentImageList.Images.Error},
            { ParameterStatus.ParameterNotCompatibleWithView, ComponentImageList.Images.Error}
        };

        internal static int GetImageIndex(ParameterStatus parameterStatus)
        {
            ComponentImageList.Images image;
            // The chosen Images member is returned as its underlying integer value. An unlisted
            // status falls back to the integer value of NoImage.
            return (int)(ImageIndexMapping.TryGetValue(parameterStatus, out image) ? image : ComponentImageList.Images.NoImage);
        }
    }
}
