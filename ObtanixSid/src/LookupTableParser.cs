/*
 * Builds a lookup table descriptor from one LookupTable XML element. Its OutputArray attribute
 * names the output array, and each Index child element pairs an index array name with an input
 * parameter name. ParseTable first collects these names with Parse and ParseIndex. It then
 * resolves them against the shared array and parameter hashtables, which must already hold those
 * definitions. Only if every check passes is a LookupTableDescriptor added to the shared lookup
 * table hashtable. A failing check writes a trace message and adds nothing.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    public class LookupTableParser
    {
        /// <summary>
        /// Stores references only; the hashtables are shared with the caller, so the descriptor
        /// added at the end and the monotonic flag set on index arrays are visible to the rest of
        /// the parse.
        /// </summary>
        public LookupTableParser(XmlNode tableNode, Hashtable lookupTableDescriptors, Hashtable arrayDescriptors, Hashtable paramDescriptors)
        {
            _tableNode = tableNode;
            _arrayDescriptors = arrayDescriptors;
            _paramDescriptors = paramDescriptors;
            _lookupTableDescriptors = lookupTableDescriptors;
        }

        #region Lookup Table Parsing

        /// <summary>
        /// Meant to run once per instance: the name and descriptor lists only grow, so a second
        /// call would append every index again.
        /// </summary>
        public void ParseTable()
        {
            if (!Parse())
                return;

            if (!ValidateLookupTable())
                return;

            // The index descriptors and input names are passed in Index element order, so position
            // i in one array belongs with position i in the other.
            var descriptor = new LookupTableDescriptor(_outputArrayDescriptor, _indexArrayDescriptors.ToArray(), _inputParameterNames.ToArray());

            // Hashtable.Add throws ArgumentException if a lookup table under the same name was
            // already added.
            _lookupTableDescriptors.Add(descriptor.Name, descriptor);
        }

        private bool Parse()
        {
            foreach (XmlNode lookupTableNode in _tableNode.Attributes)
            {
                // Any other attribute is traced and ignored. If one comes before OutputArray, the
                // message shows an empty table name because _outputArrayName is still null.
                if (lookupTableNode.Name.Equals("OutputArray"))
                    _outputArrayName = new ParameterName(lookupTableNode.Value);
                else
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Lookup Table ({1}) in SID file.", lookupTableNode.Name, _outputArrayName), "SID Parser");
            }

            if (_outputArrayName == null)
            {
                Trace.WriteLine("Missing output array name attribute in Lookup Table definition in SID file.", "SID Parser");
                return false;
            }

            // Child nodes are read in document order, which fixes the order of the index
            // dimensions. Comment and whitespace nodes have names such as "#comment", so they land
            // in the trace branch rather than failing the parse.
            foreach (XmlNode structProductNode in _tableNode.ChildNodes)
            {
                if (structProductNode.Name.Equals("Index"))
                {
                    // The first malformed Index stops the whole table; indexes parsed before it
                    // stay in the lists but are never used.
                    if (!ParseIndex(structProductNode))
                        return false;
                }
                else
                {
                    Trace.WriteLine(string.Format("Unsupported Element ({0}) found in Namespace ({1}) in SID file.", structProductNode.Name, _outputArrayName), "SID Parser");
                }
            }

            return true;
        }

        /// <summary>
        /// Both Name and Input are required. When both are present they are appended to the two
        /// parallel lists together, keeping their positions aligned.
        /// </summary>
        private bool ParseIndex(XmlNode indexNode)
        {
            string indexArrayName = null;
            string inputParameterName = null;

            foreach (XmlNode indexProductNode in indexNode.Attributes)
            {
                if (indexProductNode.Name.Equals("Name"))
                    indexArrayName = indexProductNode.Value;
                else if (indexProductNode.Name.Equals("Input"))
                    inputParameterName = indexProductNode.Value;
                else
                    Trace.WriteLine(string.Format("Unexpected Lookup Table Index attribute ({0}) in Lookup Table ({1}) in SID file.", indexProductNode.Name, _outputArrayName), "SID Parser");
            }

            if (indexArrayName == null || inputParameterName == null)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in Lookup Table Index definition in Lookup Table ({0}) in SID file.", _outputArrayName), "SID Parser");
                return false;
            }

            _indexArrayNames.Add(new ParameterName(indexArrayName));
            _inputParameterNames.Add(new ParameterName(inputParameterName));

            return true;
        }

        /// <summary>
        /// The order matters: the output descriptor must be found before ValidateArraySizes reads
        /// it, and ValidateIndexArrayNames must fill _indexArrayDescriptors before the sizes are
        /// multiplied.
        /// </summary>
        private bool ValidateLookupTable()
        {
            if (_arrayDescriptors.ContainsKey(_outputArrayName))
                _outputArrayDescriptor = (ParameterDescriptor)_arrayDescriptors[_outputArrayName];
            else
            {
                Trace.WriteLine(string.Format("Cannot find Lookup Table output array ({0}) in SID file.", _outputArrayName), "SID Parser");
                return false;
            }

            // Without at least one Index, both size products in ValidateArraySizes would stay 1
            // and the table would have no dimensions.
            if (_indexArrayNames.Count < 1)
            {
                Trace.WriteLine(string.Format("Incomplete lookup table definition in Lookup Table ({0}) in SID file.", _outputArrayName), "SID Parser");
                return false;
            }

            if (!ValidateIndexArrayNames())
                return false;

            if (!ValidateArraySizes())
                return false;

            if (!ValidateInputNames())
                return false;

            return true;
        }

        private bool ValidateIndexArrayNames()
        {
            foreach (var indexArrayName in _indexArrayNames)
            {
                // The Hashtable indexer returns null for a missing key, and 'as' yields null for a
                // value of another type, so both cases take the error branch.
                var indexArrayDescriptor = _arrayDescriptors[indexArrayName] as ParameterDescriptor;

                if (indexArrayDescriptor != null)
                {
                    ((IArrayDescriptor)indexArrayDescriptor.DataTypeDescriptor).IsMonotonicRestricted = true;
                    _indexArrayDescriptors.Add(indexArrayDescriptor);
                }
                else
                {
                    Trace.WriteLine(string.Format("Lookup Table Index ({0}) was not defined prior to defining Lookup Table ({1}) in SID file.", indexArrayName, _outputArrayName), "SID Parser");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts two output sizes: the product of the index sizes, one value per grid point, or
        /// the product of each size minus one, one value per cell. For index sizes 5 and 3 the
        /// output must hold 15 or 8 elements. An index of size 1 makes the second product 0.
        /// </summary>
        private bool ValidateArraySizes()
        {
            int ascendingArraySize = 1;
            int inferenceArraySize = 1;

            foreach (var descriptor in _indexArrayDescriptors)
            {
                ascendingArraySize *= ((IArrayDescriptor)descriptor.DataTypeDescriptor).Size;
                inferenceArraySize *= (((IArrayDescriptor)descriptor.DataTypeDescriptor).Size - 1);
            }

            if (((IArrayDescriptor)_outputArrayDescriptor.DataTypeDescriptor).Size != ascendingArraySize &&
                ((IArrayDescriptor)_outputArrayDescriptor.DataTypeDescriptor).Size != inferenceArraySize)
            {
                Trace.WriteLine(string.Format("Lookup Table Output ({0}) is not of the proper size for the defined Lookup Table Index(s) in the SID file.", _outputArrayName), "SID Parser");
                return false;
            }
            return true;
        }

        private bool ValidateInputNames()
        {
            foreach (var inputParameterName in _inputParameterNames)
            {
                if (inputParameterName == null)
                    continue;

                // Inputs are checked only against the parameter table, not the array table.
                if (!_paramDescriptors.ContainsKey(inputParameterName))
                {
                    Trace.WriteLine(string.Format("Lookup Table Input ({0}) was not defined prior to defining Lookup Table ({1}) in SID file.", inputParameterName, _outputArrayName), "SID Parser");
                    return false;
                }
            }
            return true;
        }

        #endregion

        private readonly XmlNode _tableNode;

        /// <summary>
        /// Stays null when the OutputArray attribute is absent, which Parse treats as fatal.
        /// </summary>
        private ParameterName _outputArrayName;
        /// <summary>
        /// Set only in ValidateLookupTable, after the output name is resolved.
        /// </summary>
        private ParameterDescriptor _outputArrayDescriptor;

        /// <summary>
        /// Filled in the same order as _indexArrayNames.
        /// </summary>
        private readonly List<ParameterDescriptor> _indexArrayDescriptors = new List<ParameterDescriptor>(2);

        /// <summary>
        /// Parallel to _indexArrayNames; entry i of each list comes from the same Index element.
        /// </summary>
        private readonly List<ParameterName> _inputParameterNames = new List<ParameterName>(2);
        private readonly List<ParameterName> _indexArrayNames = new List<ParameterName>(2);

        /// <summary>
        /// Arrays and parameters defined earlier in the file; this parser reads them and flags
        /// index arrays, but never adds to them.
        /// </summary>
        private readonly Hashtable _arrayDescriptors;
        private readonly Hashtable _paramDescriptors;

        private readonly Hashtable _lookupTableDescriptors;
    }
}
