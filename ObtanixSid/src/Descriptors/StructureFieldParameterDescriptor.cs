/*
 * Presents one field of a structured parameter as a parameter of its own. Its name is the base
 * parameter's escaped name, a dot and the field name. It takes its data type, limits, expression,
 * units and description from the StructureFieldDescriptor. It also keeps the base parameter name
 * and the field's index, serializes both, and always reports itself as derived.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class StructureFieldParameterDescriptor : ParameterDescriptor, ISerializable
    {
        private readonly ParameterName _baseParameterName;
        /// <summary>
        /// The field's position within its structure; Compare treats a changed index as a data type
        /// change.
        /// </summary>
        private readonly int _fieldIndex;

        public StructureFieldParameterDescriptor(CommunicationProperties communicationProperties, AccessType access,
            bool isHidden, 
            TextValue initialValue,
            StructureFieldDescriptor field, ParameterName baseParameterName, int index)
            : base(
            baseParameterName.EscapedName + "." + field.Name, 
            communicationProperties, 
            null, 
            access, 
            isHidden, 
            field.DataTypeDescriptor, 
            0, 
            0, 
            initialValue, 
            field.Minimum, 
            field.Maximum, 
            field.ExpressionDescriptor, 
            field.Units, 
            field.Description, 
            0)
        {
            _baseParameterName = baseParameterName;
            _fieldIndex = index;
        }

        /// <summary>
        /// The keys read here must match the ones written in GetObjectData.
        /// </summary>
        protected StructureFieldParameterDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _baseParameterName = (ParameterName)info.GetValue("_baseParameterName", typeof(ParameterName));
            _fieldIndex = info.GetInt32("_fieldIndex");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_baseParameterName", _baseParameterName);
            info.AddValue("_fieldIndex", _fieldIndex);
        }

        public int Index
        {
            get
            {
                return _fieldIndex;
            }
        }

        /// <summary>
        /// Only descriptors with the same name are compared. A differing index is reported as a
        /// DataType difference before the base comparison runs.
        /// </summary>
        public override void Compare(ParameterDescriptor otherDescriptor, ISidDifferencesCallback sidDifferencesCallback)
        {
            var other = otherDescriptor as StructureFieldParameterDescriptor;
            if (Equals(Name, other.Name))
            {
                if (Index != other.Index)
                {
                    sidDifferencesCallback.ParameterChanged(this, other, new List<ParameterDifferenceType> { ParameterDifferenceType.DataType });
                }

                base.Compare(otherDescriptor, sidDifferencesCallback);
            }
        }

        public ParameterName BaseParameterName
        {
            get { return _baseParameterName; }
        }

        public bool IsDerived
        {
            get
            {
                return true;
            }
        }
    }
}
