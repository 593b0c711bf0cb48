/*
 * Reads one parameter value: it sends the parameter's 4-byte handle and decodes the reply with the
 * parameter's data type descriptor.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    internal sealed class ReadValue : Request
    {
        private readonly uint _handle;
        private TextValue _value;
        private IDataTypeDescriptor _dataTypeDescriptor;

        public ReadValue(uint handle, IDataTypeDescriptor dataTypeDescriptor, FinishedDelegate finished) : base(finished)
        {
            _handle = handle;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        protected override byte Identifier { get { return ReadValueId; } }

        /// <summary>
        /// Null until a successful reply has been parsed.
        /// </summary>
        public TextValue Value { get { return _value; } }

        /// <summary>
        /// The descriptor decides how many bytes the value takes.
        /// </summary>
        protected override void ReadReplyArguments(DataStream inStream) { _value = _dataTypeDescriptor.ReadValueFromStream(inStream); }

        protected override void WriteRequestArguments(DataStream outStream) { outStream.WriteUInt32(_handle); }
    }
}
