/*
 * Describes an integer value whose bits carry names. It keeps an ordered array of parameter names
 * alongside the size and signedness from IntegerDescriptor, and serializes that array under
 * "_bitNames".
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitVectorDescriptor : IntegerDescriptor
    {
        /// <summary>
        /// Equals matches these names by index, so their order matters.
        /// </summary>
        private readonly ParameterName[] _bitNames;

        public BitVectorDescriptor(int size, bool isSigned, ParameterName[] bitNames)
            : base(size, isSigned)
        {
            _bitNames = bitNames;
        }

        protected BitVectorDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _bitNames = (ParameterName[])info.GetValue("_bitNames", typeof(ParameterName[]));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_bitNames", _bitNames);
        }

        public ParameterName[] BitNames
        {
            get { return _bitNames; }
        }

        public override string ToString()
        {
            return string.Format("BitVector - Size: {0}, Bit Name Count: {1}", Size, _bitNames.Length);
        }

        /// <summary>
        /// The same instance is equal at once. Otherwise both bit name arrays must have the same
        /// length and equal names at every index, and the base integer properties must also be
        /// equal.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            if (obj == this)
                return true;
            var other = obj as BitVectorDescriptor;
            if (other == null || _bitNames.Length != other._bitNames.Length)
                return false;

            for (var i = 0; i < _bitNames.Length; i++)
            {
                if(!Equals(_bitNames[i], other._bitNames[i]))
                    return false;
            }

            return base.Equals(obj);
        }

        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
