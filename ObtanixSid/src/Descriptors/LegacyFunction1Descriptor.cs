/*
 * Describes a legacy function, built from SID XML or from given parts: a name, one invoke
 * parameter, one result parameter and a set of further parameters. The XML constructor reads the
 * Name attribute and hands each InvokeDataItem, ResultDataItem and ParameterDataItem child to
 * DataItemParser, which fills one hashtable per kind. A definition without a name, an invoke item
 * or a result item is rejected with FormatException, which Parse traces before skipping the
 * function. Static values hold the invoke text and status numbers shared by every instance.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class LegacyFunction1Descriptor : IFunctionDescriptor, IParameterDescriptor
    {
        /// <summary>
        /// Registers the descriptor keyed by its ParameterName object. An equal key already present
        /// makes Hashtable.Add throw ArgumentException, which is not caught here.
        /// </summary>
        public static void Parse(int schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
        {
            try
            {
                LegacyFunction1Descriptor legacyfunction1Descriptor =
                    new LegacyFunction1Descriptor(schemaVersion, functionNode);
                functionDescriptors.Add(legacyfunction1Descriptor.Name, legacyfunction1Descriptor);
            }
            catch (FormatException ee)
            {
                Trace.WriteLine("FormatException in LegacyFunction1Descriptor: " + ee.Message);
            }
        }

        /// <summary>
        /// Creates a legacy function1 descriptor from an xml reference.
        /// </summary>
        /// <param name="functionNode">The xml reference</param>
        public LegacyFunction1Descriptor(int schemaVersion, XmlNode functionNode)
        {
            Hashtable invokeDescriptors = new Hashtable();
            Hashtable resultDescriptors = new Hashtable();
            // Parameter items go straight into the instance's table. Invoke and result items are
            // collected locally and reduced to one descriptor each below.
            _parameterDescriptors = new Hashtable();

            //Process attributes
            foreach (XmlNode attributeNode in functionNode.Attributes)
            {
                if (attributeNode.Name.Equals("Name"))
                {
                    this._name = new ParameterName(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LegacyFunction1 ({1}) in SID file.",
                        attributeNode.Name, _name), "SID Parser");
                }
            }

            //Read in the child nodes
            foreach (XmlNode currentChildNode in functionNode.ChildNodes)
            {
                // Element names are matched case-sensitively; any other child, including XML
                // comments, is traced and skipped.
                if (currentChildNode.Name.Equals("InvokeDataItem"))
                {
                    DataItemParser itemParser = new DataItemParser(schemaVersion, currentChildNode, null, invokeDescriptors, null, true);
                    itemParser.ParseDataItem();
                }
                else if (currentChildNode.Name.Equals("ResultDataItem"))
                {
                    new DataItemParser(schemaVersion, currentChildNode, null, resultDescriptors, null, true).ParseDataItem();
                }
                else if (currentChildNode.Name.ToString().Equals("ParameterDataItem"))
                {
                    new DataItemParser(schemaVersion, currentChildNode, null, this._parameterDescriptors, null, true).ParseDataItem();
                }
                else
                {
                    Trace.WriteLine(
                        string.Format("Unexpected child node ({0}) in LegacyFunction1 ({1}) in SID file.",
                            currentChildNode.Name, _name), "SID Parser");
                }
            }

            //Validate important variables
            if (_name == null || invokeDescriptors.Count < 1 || resultDescriptors.Count < 1)
            {
                // A name, at least one invoke item and at least one result item are required;
                // ParameterDataItem children are optional.
                Trace.WriteLine(string.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name), "SID Parser");
                throw new FormatException(string.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name));
            }

            // Only one value is taken from each table. Hashtable enumeration order is unspecified,
            // so with several invoke or result items, document order does not decide which one is
            // kept. The validation above ensures MoveNext finds a value.
            IEnumerator invokeDescriptorsValueEnumerator = invokeDescriptors.Values.GetEnumerator();
            invokeDescriptorsValueEnumerator.MoveNext();
            // The cast throws InvalidCastException if DataItemParser stored something other than a
            // ParameterDescriptor.
            _invokeParameterDescriptor = (ParameterDescriptor)invokeDescriptorsValueEnumerator.Current;

            IEnumerator resultDescriptorsValueEnumerator = resultDescriptors.Values.GetEnumerator();
            resultDescriptorsValueEnumerator.MoveNext();
            _resultParameterDescriptor = (ParameterDescriptor)resultDescriptorsValueEnumerator.Current;
        }

        public LegacyFunction1Descriptor(string name, ParameterDescriptor invokeParameterDescriptor,
            ParameterDescriptor resultParameterDescriptor, IDictionary parameterDescriptors)
        {
            this._name = new ParameterName(name);
            this._invokeParameterDescriptor = invokeParameterDescriptor;
            this._resultParameterDescriptor = resultParameterDescriptor;
            // The dictionary reference is stored as given, so later changes by the caller are
            // visible through ParameterDescriptors.
            this._parameterDescriptors = parameterDescriptors;
        }

        public ParameterName Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Mutable statics shared by all instances. InvokeReadyValue and InProgressValue are both
        /// 0, so a status of 0 alone does not tell them apart.
        /// </summary>
        public static string InvokeValue = "1";
        public static uint InvokeReadyValue = 0;
        public static uint InProgressValue = 0;
        public static uint ReadyValue = 1;
        public static uint ErrorValue = 2;

        public bool SupportsTextSearch
        {
            get
            {
                return false;
            }
        }

        public bool IsHidden
        {
            get
            {
                // Hidden exactly when the invoke parameter is hidden; the result and other
                // parameters play no part.
                return _invokeParameterDescriptor.IsHidden;
            }
        }

        public ParameterDescriptor InvokeParameterDescriptor
        {
            get
            {
                return _invokeParameterDescriptor;
            }
        }

        public ParameterDescriptor ResultParameterDescriptor
        {
            get
            {
                return _resultParameterDescriptor;
            }
        }

        public IDictionary ParameterDescriptors
        {
            get
            {
                return _parameterDescriptors;
            }
        }

        private ParameterName _name;
        private ParameterDescriptor _invokeParameterDescriptor;
        private ParameterDescriptor _resultParameterDescriptor;
        private IDictionary _parameterDescriptors;
    }
}    
