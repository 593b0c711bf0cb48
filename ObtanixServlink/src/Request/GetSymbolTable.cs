/*
 * Reads a slice of the device's symbol table and turns each entry into a ParameterDescriptor. The
 * request sends a start index and a count. The reply echoes the start index and then packs entries
 * back to back until the data ends. Each entry's type byte is matched against a list of descriptor
 * builders, and read-write entries may carry minimum and maximum values, decoded with the entry's
 * own type descriptor. A format problem throws, and the base Request turns that into a failed
 * result, though entries parsed before the error stay in the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    public sealed class GetSymbolTable : Request
    {
        private const string RoundTripFormat = "r";

        private readonly ushort _beginIndex;
        private readonly ushort _readCount;
        /// <summary>
        /// Filled by ReadReplyArguments with one descriptor per entry, in the order received.
        /// </summary>
        private readonly List<ParameterDescriptor> _descriptors = new List<ParameterDescriptor>();

        // This could be a static but that would prevent us from using custom descriptors in the future to support specific controls that we're trying to avoid supporting.
        private List<DescriptorBuilderDelegate> _descriptorBuilders = new List<DescriptorBuilderDelegate>();

        public GetSymbolTable(uint beginIndex, uint readCount, FinishedDelegate finished) : base(finished)
        {
            // Both bounds are stored as 16-bit values, so arguments above 65535 wrap; for example,
            // 65540 becomes 4.
            _beginIndex = (ushort) beginIndex;
            _readCount = (ushort) readCount;

            // The builder list must be filled before a reply is parsed, because
            // CreateDataTypeDescriptor walks it.
            InitializeBuilders();
        }

        private void InitializeBuilders()
        {
            // Note: Numeric descriptors must go before boolean, because boolean matches any raw or equivalent type.
            _descriptorBuilders.Add(FloatDescriptor.BuildDescriptor);
            // Order matters: CreateDataTypeDescriptor returns the first result that is not null,
            // so an earlier builder that accepts a type byte hides every later builder.
            _descriptorBuilders.Add(IntegerDescriptor.BuildDescriptor);
            _descriptorBuilders.Add(BooleanDescriptor.BuildDescriptor);
            _descriptorBuilders.Add(FixedRealDescriptor.BuildDescriptor);
            _descriptorBuilders.Add(StringDescriptor.BuildDescriptor);
            _descriptorBuilders.Add(TimerDescriptor.BuildDescriptor);
            _descriptorBuilders.Add(WgTimeDescriptor.BuildDescriptor);
        }

        protected override byte Identifier { get { return GetSymbolTableId; } }

        public override bool IsLarge { get { return true; } }

        public uint BeginIndex { get { return _beginIndex; } }

        public List<ParameterDescriptor> ParameterDescriptors { get { return _descriptors; } }

        protected override void ReadReplyArguments(DataStream inStream)
        {
            // A mismatch with the requested start index throws, and the base Request then records
            // no result for the whole request.
            ushort beginIndex = inStream.ReadUInt16();
            if (beginIndex != _beginIndex)
                throw new Exception("Index of first entry receieved does not match first index requested. Requested: "
                    + _beginIndex + " Received: " + beginIndex);

            // Entries have no count field, so the loop runs until every byte of the reply has been
            // consumed.
            while (inStream.Length - inStream.Position > 0)
            {
                // Each entry starts with an ASCII name, then a 4-byte value handle, one access
                // byte and one type byte.
                string parameterName = inStream.ReadString(Encoding.ASCII);
                uint valueHandle = inStream.ReadUInt32();
                byte accessByte = inStream.ReadUInt8();
                byte typeByte = inStream.ReadUInt8();
                AccessType access;
                switch (accessByte)
                {
                    // 0x01 means read-only, 0x02 and 0x03 are both treated as read-write, and any
                    // other byte aborts the whole reply.
                    case 0x01:
                        access = AccessType.ReadOnly;
                        break;
                    case 0x02:
                    case 0x03:
                        access = AccessType.ReadWrite;
                        break;
                    default:
                        throw new Exception("Unsupported access type in symbol table: 0x" + accessByte.ToString("x") + " (" + parameterName + ")");
                }

                // Throws if no builder accepts the type byte.
                IDataTypeDescriptor dataTypeDescriptor = CreateDataTypeDescriptor(parameterName, typeByte);

                // Parameters can have limits for all types except strings and booleans.  While they're sent even for strings and booleans,
                // we're not grabbing them and just using the regualar min/max for the parameter instead.
                RangeLimitDescriptor rangeMin = null;
                RangeLimitDescriptor rangeMax = null;
                // Only read-write entries are followed by limit values, so for a read-only entry
                // the next entry begins right after the type byte.
                if (access == AccessType.ReadWrite)
                {
                    if (dataTypeDescriptor is StringDescriptor)
                    {
                        // String parameters are exposed as read-only here, and their two limit
                        // values are read only to move the stream past them.
                        access = AccessType.ReadOnly;
                        // Skipping. (value is 1 byte if constant string (max length = count = 0), else (length + 4) bytes)
                        dataTypeDescriptor.ReadValueFromStream(inStream);
                        // Skipping. (same size as above)
                        dataTypeDescriptor.ReadValueFromStream(inStream);
                    }
                    else if (dataTypeDescriptor is INumericDescriptor)
                    {
                        // The minimum comes before the maximum, and each is decoded with the
                        // entry's numeric descriptor, so its width follows the parameter type.
                        rangeMin = new RangeLimitDescriptor(true, GetRangeLimitValue(inStream, (INumericDescriptor)dataTypeDescriptor));
                        rangeMax = new RangeLimitDescriptor(true, GetRangeLimitValue(inStream, (INumericDescriptor)dataTypeDescriptor));
                    }
                }

                // The descriptor carries only the servlink handle for communication, with no
                // address and no initial value, and it is not hidden.
                ParameterDescriptor descriptor = new ParameterDescriptor(name: parameterName.ToString(),
                                                                         communicationProperties: new CommunicationProperties(servlinkHandle: valueHandle),
                                                                         address: null,
                                                                         access: access,
                                                                         isHidden: false,
                                                                         dataTypeDescriptor: dataTypeDescriptor, 
                                                                         minimum: rangeMin,
                                                                         maximum: rangeMax,
                                                                         initialValue: null
                    );
                _descriptors.Add(descriptor);
            }
        }

        private TextValue GetRangeLimitValue(DataStream inStream, INumericDescriptor dataTypeDesc)
        {
            return dataTypeDesc.ReadValueFromStream(inStream);
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            // Begin index and count go out as two 16-bit values; begin 10 with count 5 is written
            // as 10, then 5.
            outStream.WriteUInt16(_beginIndex);
            outStream.WriteUInt16(_readCount);
        }

        private IDataTypeDescriptor CreateDataTypeDescriptor(string name, byte typeId)
        {
            foreach (DescriptorBuilderDelegate descriptorBuilder in _descriptorBuilders)
            {
                // A builder signals no match by returning null.
                IDataTypeDescriptor dataTypeDescriptor = descriptorBuilder(typeId);
                if (dataTypeDescriptor != null)
                    return dataTypeDescriptor;
            }
            throw new Exception("Unsupported type in symbol table: 0x" + typeId.ToString("x") + " (" + name + ")");
        }
    }
}
