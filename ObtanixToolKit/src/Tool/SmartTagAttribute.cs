using System;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Marks a member for inclusion in a smart tag.
    /// </summary>
    public class SmartTagAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute only; it carries no data.
        /// </summary>
        public SmartTagAttribute()
        {
        }
    }
}
