using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    public static class SerializationInfoTypedExtensions
    {
        /// <summary>True when the entry exists and holds a T (or null).</summary>
        public static bool CanGetValue<T>(this SerializationInfo info, string name)
        {
            return info.CanGetValue(name, typeof(T));
        }
    }
}
