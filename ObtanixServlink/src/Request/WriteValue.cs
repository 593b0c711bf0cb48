/*
 * Writes one encoded value to a parameter on the device. The caller supplies the value already
 * encoded in a DataStream. The request sends the 4-byte handle and the descriptor's servlink type
 * id, then copies the whole stream from its start.
 */
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// Writes a value to a specific parameter.
    /// </summary>
    internal sealed class WriteValue : Request
    {
        private readonly uint _handle;
        private readonly DataStream _value;
        private readonly IDataTypeDescriptor _descriptor;

        public WriteValue(uint servlinkHandle, DataStream value, IDataTypeDescriptor descriptor, FinishedDelegate finished) : base(finished)
        {
            _handle = servlinkHandle;
            _value = value;
            _descriptor = descriptor;
        }

        protected override byte Identifier { get { return WriteValueId; } }

        public DataStream Value 
        {
            get
            {
                // Rewinds before returning, so readers see the value from its first byte even
                // after it was copied into a request.
                _value.Position = 0;
                return _value;
            }
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            outStream.WriteUInt32(_handle);
            _descriptor.WriteServlinkTypeIdToStream(outStream);
            // Rewinds so the full value is copied even if the stream was read before; a 4-byte
            // value yields the handle, the type id and then those 4 bytes.
            _value.Position = 0;
            _value.MoveBytesTo(outStream.EncodedStream, (int)_value.Length);
        }

        public override bool Equals(object obj)
        {
            WriteValue request = obj as WriteValue;
            if (request == null)
                return false;
            // Two writes match when they target the same handle and their value streams compare
            // equal; the descriptor is not compared.
            return request._handle.Equals(_handle)
                && request._value.Equals(_value);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
