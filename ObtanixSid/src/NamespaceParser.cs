/*
 * Parses one Namespace element and recurses into nested namespaces, passing every child element to
 * the parser for its kind. All parsers write into the same descriptor tables passed down from the
 * caller. A shared stack holds the names of the enclosing namespaces. Each namespace pushes its
 * name before reading its children and pops it afterwards, so GetNamePrefix builds the dotted
 * prefix for the items declared inside. Children are handled in document order, so an item can
 * only refer to definitions that appear before it.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    public class NamespaceParser
    {
        /// <summary>
        /// Only stores references; the tables and the name stack are shared by every nested
        /// NamespaceParser.
        /// </summary>
        public NamespaceParser(int schemaVersion, XmlNode namespaceNode, Hashtable lookupTableDescriptors, Hashtable arrayDescriptors, Hashtable parameterDescriptors, Hashtable constantDescriptors, Hashtable enumerationDescriptors, IDictionary eventStatusDescriptors, IDictionary bitVectorEventDescriptors, IDictionary logicMgrDescriptors, Dictionary<string, StructureDescriptor> structureDescriptors, Dictionary<ParameterName, StructureParameterDescriptor> structureParameterDescriptors, Stack fullNamePath, bool nullTerminateMaxLengthStrings)
        {
            _schemaVersion = schemaVersion;
            _namespaceNode = namespaceNode;
            _lookupTableDescriptors = lookupTableDescriptors;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
            _constantDescriptors = constantDescriptors;
            _enumerationDescriptors = enumerationDescriptors;
            _eventStatusDescriptors = eventStatusDescriptors;
            _bitVectorEventDescriptors = bitVectorEventDescriptors;
            _logicMgrDescriptors = logicMgrDescriptors;
            _structureDescriptors = structureDescriptors;
            _structureParameterDescriptors = structureParameterDescriptors;
            _fullNamePath = fullNamePath;
            _nullTerminateMaxLengthStrings = nullTerminateMaxLengthStrings;
        }

        #region Namespace Parsing

        public void ParseNamespace()
        {
            foreach (XmlNode namespaceProductNode in _namespaceNode.Attributes)
            {
                if (namespaceProductNode.Name.Equals("Name"))
                {
                    // DecodeName turns _xHHHH_ escape sequences back into characters. After the
                    // replace below, a name such as "a.b" becomes "a..b".
                    _name = XmlConvert.DecodeName(namespaceProductNode.Value);
                    _name = _name.Replace(".", ".."); // escape dots in the namespace name - used to stand in for brackets for arrays in QnxParameter names.
                    // The push happens while attributes are read, so the name is on the stack
                    // before any child is parsed.
                    _fullNamePath.Push(_name);
                }
                else
                {
                    // Attributes other than Name are traced and skipped.
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Data Item ({1}) in SID file.", namespaceProductNode.Name, _name), "SID Parser");
                }
            }

            if (_name == null)
            {
                Trace.WriteLine("Missing name attribute in Namespace definition in SID file.", "SID Parser");
                // Returning here leaves the stack balanced, because no name was pushed.
                return;
            }

            foreach (XmlNode execUnitProductNode in _namespaceNode.ChildNodes)
            {
                if (execUnitProductNode.Name.Equals("Namespace"))
                {
                    // A nested namespace pushes its name on top of this one and pops it before the
                    // next sibling is handled, so siblings see this namespace's prefix again.
                    new NamespaceParser(_schemaVersion,
                        execUnitProductNode,
                        _lookupTableDescriptors,
                        _arrayDescriptors,
                        _parameterDescriptors,
                        _constantDescriptors,
                        _enumerationDescriptors,
                        _eventStatusDescriptors,
                        _bitVectorEventDescriptors,
                        _logicMgrDescriptors,
                        _structureDescriptors,
                        _structureParameterDescriptors,
                        _fullNamePath, 
                        _nullTerminateMaxLengthStrings).ParseNamespace();
                }
                else if (execUnitProductNode.Name.Equals("DataItem"))
                {
                    // The prefix is computed at the moment of the call, from the stack as it
                    // stands.
                    new DataItemParser(_schemaVersion, execUnitProductNode, _arrayDescriptors, _parameterDescriptors, _enumerationDescriptors, GetNamePrefix(), _nullTerminateMaxLengthStrings).ParseDataItem();
                }
                else if (execUnitProductNode.Name.Equals("Constant"))
                {
                    ConstantDescriptor.Parse(_schemaVersion, execUnitProductNode, _constantDescriptors, GetNamePrefix());
                }
                else if (execUnitProductNode.Name.Equals("LookupTable"))
                {
                    // No prefix is passed; names are resolved against the tables as filled so far,
                    // so the referenced arrays and inputs must appear earlier in the file.
                    new LookupTableParser(execUnitProductNode, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors).ParseTable();
                }
                else if (execUnitProductNode.Name.Equals("Enumeration"))
                {
                    EnumerationDescriptor.Parse(execUnitProductNode, _enumerationDescriptors, GetNamePrefix());
                }
                else if (execUnitProductNode.Name.Equals("EventStatus"))
                {
                    EventStatusDescriptor.Parse(_schemaVersion, execUnitProductNode, _eventStatusDescriptors, _enumerationDescriptors, GetNamePrefix());
                }
                else if (execUnitProductNode.Name.Equals("LogicManager"))
                {
                    LogicManagerDescriptor.Parse(execUnitProductNode, _logicMgrDescriptors, GetNamePrefix(), _enumerationDescriptors);
                }
                else if (execUnitProductNode.Name.Equals("Structure"))
                {   // must parse prior to StructureItem, since the StructureItem refers to the structure.
                    StructureDescriptor.Parse(execUnitProductNode, _schemaVersion, _structureDescriptors, _enumerationDescriptors, GetNamePrefix(), _nullTerminateMaxLengthStrings);   
                }
                else if (execUnitProductNode.Name.Equals("StructureItem"))
                {   // must parse after all data items have been parsed, since the Structure Item can refer to DataItems in the SID.
                    StructureParameterDescriptor.Parse(execUnitProductNode, _structureParameterDescriptors, _structureDescriptors, _parameterDescriptors, GetNamePrefix());  
                }
                else
                {
                    // Comment and whitespace nodes also reach this branch and are only traced.
                    Trace.WriteLine(string.Format("Unsupported element ({0}) found in Namespace ({1}) in SID file.", execUnitProductNode.Name, _name), "SID Parser");  
                }
            }
            // Removes this namespace's name so the parent continues with its own prefix.
            _fullNamePath.Pop();
        }

        /// <summary>
        /// Stack enumerates from the top, the innermost name, to the bottom, and each step
        /// prepends, so the outermost name ends up first. With "A" pushed and then "B", the loop
        /// gives "B." and then "A.B.". The result ends with a dot, and an empty stack gives null.
        /// </summary>
        private string GetNamePrefix()
        {
            string namePrefix = null;

            var pathEnumerator = _fullNamePath.GetEnumerator();
            while (pathEnumerator.MoveNext())
            {
                namePrefix = pathEnumerator.Current + "." + namePrefix;
            }
            return namePrefix;
        }

        #endregion

        private readonly XmlNode _namespaceNode;

        /// <summary>
        /// Null until a Name attribute is read; ParseNamespace stops if it is still null.
        /// </summary>
        private string _name;

        private readonly Hashtable _lookupTableDescriptors;
        private readonly Hashtable _arrayDescriptors;
        private readonly Hashtable _parameterDescriptors;
        private readonly Hashtable _constantDescriptors;
        private readonly Hashtable _enumerationDescriptors;
        private readonly IDictionary _eventStatusDescriptors;
        private readonly IDictionary _logicMgrDescriptors;
        private readonly IDictionary _bitVectorEventDescriptors;

        private readonly Dictionary<string, StructureDescriptor> _structureDescriptors;
        private readonly Dictionary<ParameterName, StructureParameterDescriptor> _structureParameterDescriptors;
        /// <summary>
        /// Shared stack of decoded, dot-escaped namespace names, innermost on top.
        /// </summary>
        private readonly Stack _fullNamePath;
        private readonly int _schemaVersion;
        private readonly bool _nullTerminateMaxLengthStrings;
    }
}
