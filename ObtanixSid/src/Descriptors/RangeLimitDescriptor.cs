using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;

using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A container for either a constant or a Parameter based range limit
    /// </summary>
    [Serializable]
    [TypeConverter(typeof (RangeLimitDescriptorConverter))]
    public class RangeLimitDescriptor : ISerializable
    {
        /// <summary>
        /// Parses a RangeLimitDescriptor. If there are no attributes in the node, it will <see langword="return"/>
        /// an inclusive constant value.
        /// </summary>
        /// <param name="rangeLimitNode">The xml node containing the range info.</param>
        /// <param name="dataItemName">The name of the data item being parsed.</param>
        /// <param name="dataTypeDescriptor">The data type descriptor for this data item.</param>
        /// <returns>The parsed RangeLimitDescriptor.</returns>
        public static RangeLimitDescriptor Parse(XmlNode rangeLimitNode, string dataItemName, IDataTypeDescriptor dataTypeDescriptor)
        {
            const bool defaultInclusive = true;
            // A node with no attributes at all is read as a bare constant; its inner text is the
            // limit and the limit is inclusive.
            if (rangeLimitNode.Attributes.Count < 1)
                return new RangeLimitDescriptor(defaultInclusive, dataTypeDescriptor.CreateValue(rangeLimitNode.InnerText));

            // Once any attribute is present the limit must sit in a child element, so an
            // attribute-only node is rejected here rather than failing on ChildNodes[0] below.
            if (!rangeLimitNode.HasChildNodes)
            {
                throw new XmlException(string.Format("Invalid Range Limit Node in Data Item ({0}) in SID file.", dataItemName));
            }

            bool inclusive = defaultInclusive;
            // Only "Inclusive" is understood; any other attribute is traced and ignored, so a
            // misspelled attribute leaves the limit inclusive.
            foreach (XmlNode attributeNode in rangeLimitNode.Attributes)
            {
                if (attributeNode.Name.Equals("Inclusive"))
                    inclusive = XmlConvert.ToBoolean(attributeNode.Value);
                else
                {
                    Trace.WriteLine(string.Format("Unexpected range attribute ({0}) in Data Item ({1}) in SID file.", attributeNode, dataItemName), "SID Parser");
                }
            }

            // Only the first child is examined; further children are ignored.
            if (rangeLimitNode.ChildNodes[0].Name.Equals("Constant"))
            {
                // CreateValue validates the text against the data type, so a constant the type
                // cannot parse throws here.
                return new RangeLimitDescriptor(inclusive, dataTypeDescriptor.CreateValue(rangeLimitNode.ChildNodes[0].InnerText));
            }
            if (rangeLimitNode.ChildNodes[0].Name.Equals("ParameterValue"))
            {
                // ParameterValue limits are recognized in the file but rejected, so a SID using
                // one fails to load instead of being skipped.
                throw new InvalidOperationException("Parameter based range limits are not supported");
            }
            throw new XmlException(string.Format("Unexpected range type node ({0}) in Data Item ({1}) in SID file.",
                rangeLimitNode.ChildNodes[0], dataItemName));
        }

        /// <summary>
        /// Creates a new instance of the RangeLimitDescriptor class using a constant value.
        /// </summary>
        /// <param name="inclusive"><see langword="true"/> if range limit is inclusive; otherwise, <see langword="false"/>.</param>
        /// <param name="value">The numeric limit. May not be <see langword="null"/>.</param>
        public RangeLimitDescriptor(bool inclusive, TextValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            _inclusive = inclusive;
            _value = value;
        }

        /// <summary>
        /// Creates a new instance of the RangeLimitDescriptor class using a parameter name.
        /// </summary>
        /// <param name="inclusive"><see langword="true"/> if range limit is inclusive; otherwise, <see langword="false"/>.</param>
        /// <param name="parameterName">The numeric limit. May not be <see langword="null"/>.</param>
        public RangeLimitDescriptor(bool inclusive, ParameterName parameterName)
        {
            // An empty escaped name counts as missing, because IsConstant and ValidateDependencies
            // rely on a non-null name meaning a real parameter.
            if (parameterName == null || string.IsNullOrEmpty(parameterName.EscapedName))
            {
                throw new ArgumentNullException("parameterName");
            }

            _inclusive = inclusive;
            _parameterName = parameterName;
        }

        /// <summary>
        /// Creates a new instance of the RangeLimitDescriptor class.
        /// </summary>
        /// <param name="inclusive"><see langword="true"/> if range limit is inclusive; otherwise, <see langword="false"/>.</param>
        /// <param name="value">The constant limit. May not be <see langword="null"/>.</param>
        /// <param name="parameterName">The parameter limit. May not be <see langword="null"/>.</param>
        public RangeLimitDescriptor(bool inclusive, TextValue value, ParameterName parameterName)
        {
            _value = value;
            _inclusive = inclusive;
            _parameterName = parameterName;
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        protected RangeLimitDescriptor(SerializationInfo info, StreamingContext context)
        {
            // The parameter name is read first and may come back null for constant limits.
            _parameterName = (ParameterName) info.GetValue("_parameterName", typeof (ParameterName));
            // Older serialized data stored the value as a plain string, so a TextValue is read
            // when available and a string is wrapped otherwise.
            if (info.CanGetValue("_value", typeof(TextValue)))
            {
                _value = (TextValue) info.GetValue("_value", typeof (TextValue));
            }
            else
            {
                _value = new TextValue(info.GetString("_value"));
            }
            _inclusive = info.GetBoolean("_inclusive");
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> instance with the data needed to serialize this instance.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        /// <remarks>
        /// Used for an AppDomain boundary.
        /// </remarks>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_parameterName", _parameterName);
            info.AddValue("_value", _value);
            info.AddValue("_inclusive", _inclusive);
        }

        /// <summary>
        /// Gets the string value if a constant limit value or null otherwise.
        /// </summary>
        public TextValue ConstantValue
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets the parameter name if a parameter based limit or null otherwise.
        /// </summary>
        [Browsable(false)]
        public ParameterName ParameterName
        {
            get { return _parameterName; }
        }

        /// <summary>
        /// Gets a value indicating if the limit is inclusive.
        /// </summary>
        public bool Inclusive
        {
            get { return _inclusive; }
        }

        /// <summary>
        /// Gets a value indicating if the limit if constant (<see langword="true"/>) or
        /// parameter based (<see langword="false"/>).
        /// </summary>
        [Browsable(false)]
        public bool IsConstant
        {
            get { return _parameterName == null; }
        }
        #region Implementation

        /// <summary>
        /// Checks that a RangeLimitDescriptor has dependencies that reside in the paraeterDescriptors parameter.
        /// </summary>
        /// <param name="parameterDescriptors">The parameter descriptors to check.</param>
        /// <returns><see langword="true"/> if all descriptors exist in the parameterDescriptors, <see langword="false"/>
        /// otherwise.</returns>
        internal bool ValidateDependencies(IDictionary parameterDescriptors)
        {
            // A constant limit has no dependencies; a parameter limit needs its name as a key in
            // the given dictionary.
            return IsConstant || parameterDescriptors.Contains(_parameterName);
        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            var rangeLimitDescriptor = obj as RangeLimitDescriptor;
            if (rangeLimitDescriptor == null)
            {
                return false;
            }
            // Two limits are equal only when inclusiveness, constant and parameter all match, with
            // nulls matching nulls.
            return _inclusive == rangeLimitDescriptor._inclusive &&
                   Equals(_value, rangeLimitDescriptor._value) &&
                   Equals(_parameterName, rangeLimitDescriptor._parameterName);
        }

        /// <summary>
        /// Hashing stays reference-based, so equal descriptors can hash differently; they are
        /// unreliable as dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
        #region Private

        private bool _inclusive;
        private TextValue _value;
        private ParameterName _parameterName;

        #endregion
    }
}
