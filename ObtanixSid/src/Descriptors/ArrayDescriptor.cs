/*
 * Describes a fixed-size array by pairing an element data type descriptor with an element count
 * and an optional expression, and serializes both through custom serialization. Reading and
 * writing values are handed straight to the element type descriptor. ExtractValues regroups a flat
 * element list into one value per structure when the element type is a structure. Two arrays are
 * equal when their element type, size and expression all match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class ArrayDescriptor : BaseArrayDescriptor
    {
        private readonly int _size;
        private IDataTypeDescriptor _deviceDataType;

        public ArrayDescriptor(IDataTypeDescriptor dataTypeDesc, int size, ExpressionDescriptor expression = null)
            : base(expression, isMontonicrestricted: false)
        {
            _deviceDataType = dataTypeDesc;
            _size = size;
        }

        /// <summary>
        /// Deserialization constructor: the keys read here must match those written in
        /// GetObjectData, including "_dataTypeDesc" for the element type.
        /// </summary>
        protected ArrayDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _size = info.GetInt32("_size");
            _deviceDataType = (IDataTypeDescriptor)info.GetValue("_dataTypeDesc", typeof(IDataTypeDescriptor));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_size", _size);
            info.AddValue("_dataTypeDesc", DeviceDataType);
        }

        public override Int32 Size
        {
            get
            {
                return _size;
            }
        }

        public override IDataTypeDescriptor DeviceDataType
        {
            get
            {
                return _deviceDataType;
            }
        }

        /// <summary>
        /// The element type descriptor writes the whole array value; this method adds nothing of
        /// its own around it.
        /// </summary>
        public override void WriteValueToStream(TextValue value, Utility.DataStream dataStream)
        {
            DeviceDataType.WriteValueToStream(value, dataStream);
        }

        public override TextValue ReadValueFromStream(Utility.DataStream dataStream)
        {
            return DeviceDataType.ReadValueFromStream(dataStream);
        }

        public override void WriteServlinkTypeIdToStream(Utility.DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The cast accepts any ArrayDescriptor, including derived types, and the expression is
        /// compared through IsEqualExpression from the base class.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            var otherArrayDescriptor = obj as ArrayDescriptor;
            if (otherArrayDescriptor == null)
            {
                return false;
            }

            return ((DeviceDataType.Equals(otherArrayDescriptor.DeviceDataType) && Size == otherArrayDescriptor.Size) && IsEqualExpression(otherArrayDescriptor));
        }

        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Non-structure element types return the flat elements unchanged. For a structure,
        /// elements are taken in order and grouped by the structure's field count. With 2 fields,
        /// [a, b, c, d] becomes [[a, b], [c, d]], and with a fifth element e, that e is not part of
        /// any group and is not returned. A structure with no fields yields an empty array, because
        /// the count is checked only after an element is added.
        /// </summary>
        public TextValue[] ExtractValues(TextValue value)
        {
            if (!(DeviceDataType is StructureDescriptor))
                return value.Elements;

            var descriptor = (StructureDescriptor)DeviceDataType;

            var arrayElements = new List<TextValue>();

            var structElements = new List<TextValue>();
            foreach (TextValue element in value.Elements)
            {
                structElements.Add(element);
                if (structElements.Count == descriptor.Fields.Count)
                {
                    arrayElements.Add(new TextValue(structElements.ToArray()));
                    structElements.Clear();
                }
            }

            return arrayElements.ToArray();
        }
    }
}
