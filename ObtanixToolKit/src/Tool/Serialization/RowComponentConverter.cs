/*
 * Accepts serialized data through its ISerializable constructor and writes nothing back; both
 * members are empty, so no stored entry is read.
 */
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess.Serialization;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Serialization
{
    class RowComponentConverter : ISerializable
    {
        protected RowComponentConverter(SerializationInfo info, StreamingContext context)
        {

        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            
        }
    }
}
