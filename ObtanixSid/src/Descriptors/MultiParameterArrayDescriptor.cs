/*
 * Describes an array whose elements are separate device parameters, each held as an element
 * descriptor in an untyped list. Size is the list count, and the device data type comes from the
 * first element, so every value read or write goes through that element's type. When the base
 * class holds an expression, initial values and range limits given for the whole array are
 * inverse-evaluated into element values of that device type. Serialization stores the element list
 * next to whatever the base class stores.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class MultiParameterArrayDescriptor : BaseArrayDescriptor
    {
        #region Constructors

        public MultiParameterArrayDescriptor(ArrayList elementDescriptors, ExpressionDescriptor expression = null)
            : base(expression, false)
        {
            // Only the reference is kept, so later changes the caller makes to the list show up in
            // Size and DeviceDataType.
            _elementDescriptors = elementDescriptors;
        }

        protected MultiParameterArrayDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            _elementDescriptors = (ArrayList)info.GetValue("_elementDescriptors", typeof(ArrayList));
        }

        #endregion

        #region Serialization

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_elementDescriptors", _elementDescriptors);
        }
        #endregion

        #region Fields

        private ArrayList _elementDescriptors;

        #endregion

        #region Properties

        [Browsable(false)]
        public ArrayList ElementDescriptors
        {
            get { return _elementDescriptors; }
            set { _elementDescriptors = value; }
        }

        [Browsable(false)]
        public override int Size
        {
            get { return _elementDescriptors.Count; }
        }

        public override IDataTypeDescriptor DeviceDataType
        {
            // Requires a non-empty list whose first item is a MultiParamArrayElementDescriptor; an
            // empty list throws from the ArrayList indexer, and any other item type fails the
            // cast.
            get { return ((MultiParamArrayElementDescriptor)_elementDescriptors[0]).DataType; }
        }
        #endregion

        #region Methods

        // Elements are separate device parameters, so a value is read and written one element at a time through the element type.
        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            DeviceDataType.WriteValueToStream(value, dataStream);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            return DeviceDataType.ReadValueFromStream(dataStream);
        }

        public override void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        public override bool Equals(object obj)
        {
            var other = obj as MultiParameterArrayDescriptor;
            // Element lists must match in count and pairwise in order before the expressions are
            // compared.
            if (other == null || _elementDescriptors.Count != other._elementDescriptors.Count)
                return false;
            for (int i = 0; i < _elementDescriptors.Count; ++i)
                if (!_elementDescriptors[i].Equals(other._elementDescriptors[i])) return false;

            return IsEqualExpression(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public TextValue ElementInitialValue(TextValue arrayInitialValue, int index)
        {
            // A null array value gives null for every index.
            if (arrayInitialValue == null) return null;
            if (!HasExpression) return arrayInitialValue[index];

            // The element is mapped back through the expression using the array value's own
            // culture, giving a value in the device element type.
            return InverseEvaluateExpression(arrayInitialValue[index], arrayInitialValue.CultureInfo, DeviceDataType);
        }

        public RangeLimitDescriptor ElementRangeLimit(RangeLimitDescriptor arrayRangeLimit)
        {
            // Without an expression, the array limit applies unchanged to each element.
            if (!HasExpression)
                return arrayRangeLimit;
            // The Inclusive flag is kept, and the constant is inverse-evaluated with the invariant
            // culture.
            return new RangeLimitDescriptor(arrayRangeLimit.Inclusive,
                                            InverseEvaluateExpression(arrayRangeLimit.ConstantValue,
                                                                      System.Globalization.CultureInfo.InvariantCulture,
                                                                      DeviceDataType));
        }
        #endregion
    }
}
