using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A function with one invoke data item, declared by a LegacyFunction3 element.
    /// </summary>
    [Serializable]
    public class LegacyFunction3Descriptor : IFunctionDescriptor, IParameterDescriptor
    {
        private readonly ParameterName _name;
        private readonly ParameterDescriptor _invokeParameterDescriptor;

        public static void Parse(int schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
        {
            try
            {
                var function = new LegacyFunction3Descriptor(schemaVersion, functionNode);
                functionDescriptors.Add(function.Name, function);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in LegacyFunction3Descriptor: " + e.Message);
            }
        }

        public LegacyFunction3Descriptor(int schemaVersion, XmlNode functionNode)
        {
            var parameterDescriptors = new Hashtable();
            foreach (XmlNode attribute in functionNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    _name = new ParameterName(attribute.Value);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LegacyFunction3 ({1}) in SID file.", attribute.Name, _name), "SID Parser");
                }
            }

            foreach (XmlNode childNode in functionNode.ChildNodes)
            {
                if (childNode.Name.Equals("InvokeDataItem"))
                {
                    new DataItemParser(schemaVersion, childNode, null, parameterDescriptors, null, true).ParseDataItem();
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in LegacyFunction3 ({1}) in SID file.", childNode.Name, _name), "SID Parser");
                }
            }

            if (_name == null || parameterDescriptors.Count < 1)
            {
                throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction3 definition for {0} in SID file.", _name));
            }

            IEnumerator e = parameterDescriptors.Values.GetEnumerator();
            e.MoveNext();
            _invokeParameterDescriptor = (ParameterDescriptor)e.Current;
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public bool IsHidden
        {
            get { return _invokeParameterDescriptor.IsHidden; }
        }

        public ParameterDescriptor InvokeParameterDescriptor
        {
            get { return _invokeParameterDescriptor; }
        }
    }
}
