#region Using directives
using System;
using System.Collections.Generic;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Updating;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
#endregion

namespace Obtanix.Automation
{
    /// <summary>
    /// An individual event.
    /// </summary>
    public class Event
    {
        private readonly IDictionary<string, IConvertible> _eventAttribValues = new Dictionary<string, IConvertible>();


        internal Event(IEventStatusParameter eventParameter, IStructure eventData)
        {
            foreach (IEventAttributeDescriptor eventAttrib in eventParameter.Descriptor.Attributes)
            {
                TextValue eventValue = eventParameter.ExtractAttributeValue(eventData, eventAttrib);
                // Attribute names must be unique, because Add throws on a duplicate key.
                _eventAttribValues.Add(eventAttrib.Name, ((IBasicDataTypeDescriptor)eventAttrib.DataTypeDescriptor).ConvertToPrimitive(eventValue));
            }
        }

        /// <summary>
        /// Gets the value of the specified attribute.
        /// </summary>
        /// <param name="attributeName">The specified attribute name.</param>
        /// <returns>The value of the attribute.</returns>
        /// <exception cref="ArgumentException">If the attribute is not found.</exception>
        public IConvertible GetAttributeValue(string attributeName)
        {
            if (!_eventAttribValues.ContainsKey(attributeName))
                // this is not ok, throw
                throw new ArgumentException("Specified attribute name not found: " + attributeName);

            return _eventAttribValues[attributeName];
        }

        public override string ToString()
        {
            StringBuilder build = new StringBuilder();
            foreach(KeyValuePair<string, IConvertible> kv in _eventAttribValues)
            {
                build.Append(kv.Key + " - "+  kv.Value + ", ");
            }
            // Drops the trailing ", "; with no attributes the length is 0 and this throws.
            return build.ToString(0, build.Length - 2);
        }
    }
}
