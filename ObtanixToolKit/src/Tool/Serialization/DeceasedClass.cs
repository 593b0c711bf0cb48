using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool.Serialization
{
    /// <summary>
    /// Handles deserialization of classes removed from the current version of ToolKit.
    /// </summary>
    [Serializable]
    public class DeceasedClass : ISerializable
    {
        /// <summary>
        /// This private constructor will prevent this class from being instantiated by itself.
        /// </summary>
        private DeceasedClass()
        {
        }

        /// <summary>
        /// Nothing is read from the stream, so the stored fields of a removed class are dropped and
        /// only an empty placeholder is produced.
        /// </summary>
        protected DeceasedClass(SerializationInfo info, StreamingContext context)
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
