/*
 * Holds one fixed, possibly missing number as a plotting data value, serialized under the single
 * key "_value". Setting Value stores the number and raises ValueChanged. Status is always None and
 * StatusChanged is never raised by this code. Equality compares the stored numbers, while the hash
 * code is the base object's.
 */
using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    [Serializable]
    public class ConstantDataValue : IDataValue, ISerializable
    {
        private double? _value;

        public event System.Action ValueChanged;
        public event System.Action StatusChanged;
        
        public ConstantDataValue()
        { }

        public ConstantDataValue(double value)
        {
            _value = value;
        }

        /// <summary>
        /// Copies only the number, so the copy has its own, empty event lists.
        /// </summary>
        public ConstantDataValue(ConstantDataValue referenceValue)
        {
            _value = referenceValue._value;
        }

        public ConstantDataValue(SerializationInfo info, StreamingContext context)
        {
            _value = info.Get<double?>("_value");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_value", _value);
        }

        public double? Value
        {
            get { return _value; }
            set
            {
                _value = value;
                var handler = ValueChanged;
                if (handler != null)
                    handler();
            }
        }

        public ParameterStatus Status
        {
            // A constant has no device state to report, so no status flags are set.
            get { return ParameterStatus.None; }
        }

        public IDataValue Clone()
        {
            return new ConstantDataValue(this);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ConstantDataValue;
            if (other == null)
                return false;
            // Nullable comparison: two missing values are equal, and a missing value never equals
            // a number.
            return (_value == other._value);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Nullable ToString gives an empty string when no value is held.
            return _value.ToString();
        }
    }
}
