using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.WpfUtility.ColorPicker
{
    /// <summary>
    /// Lets a colour picker report that a system colour was chosen, instead of a fixed value.
    /// </summary>
    public interface ISystemColorSelector
    {
        /// <summary>
        /// Will be true if a user is manually selecting system color as a pen/fill color
        /// </summary>
        bool IsSystemColorSelected { get; }

        /// <summary>
        /// Returns the system color
        /// </summary>
        SerializableColor SystemColor { get; }
    }
}
