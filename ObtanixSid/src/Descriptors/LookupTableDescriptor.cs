/*
 * Describes a lookup table: one output array parameter plus index array parameters, each paired by
 * position with an input parameter name. Derived properties combine the flags and sizes of these
 * arrays. After deserialization every index array is marked monotonic restricted.
 * HasValidDependencies checks the table against a dictionary of parameter descriptors keyed by
 * name. Compare reports differences from another table through a callback. Equality and hashing
 * centre on the output array's name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class LookupTableDescriptor : IParameterDescriptor, ISerializable
    {
        /// <summary>
        /// Each descriptor's DataTypeDescriptor is cast to IArrayDescriptor throughout, so an array
        /// descriptor type is a precondition.
        /// </summary>
        private readonly ParameterDescriptor _outputArrayDescriptor;
        /// <summary>
        /// _indexArrayDescriptors[i] is paired with _inputParameterNames[i]. HasValidDependencies
        /// rejects tables whose two lengths differ.
        /// </summary>
        private readonly ParameterDescriptor[] _indexArrayDescriptors;
        private readonly ParameterName[] _inputParameterNames;

        /// <summary>
        /// The arrays are stored as given, without copying or validation. The properties return
        /// these same array instances.
        /// </summary>
        public LookupTableDescriptor(ParameterDescriptor outputArrayDescriptor, ParameterDescriptor[] indexArrayDescriptors, ParameterName[] inputParameterNames)
        {
            _outputArrayDescriptor = outputArrayDescriptor;
            _indexArrayDescriptors = indexArrayDescriptors;
            _inputParameterNames = inputParameterNames;
        }

        protected LookupTableDescriptor(SerializationInfo info, StreamingContext context)
        {
            // The serialized key is "_indexInputParameterNames", not the field name. It must stay
            // in step with GetObjectData.
            _inputParameterNames =
                (ParameterName[])info.GetValue("_indexInputParameterNames", typeof (ParameterName[]));
            _outputArrayDescriptor = (ParameterDescriptor)info.GetValue("_outputArrayDescriptor", typeof(ParameterDescriptor));
            _indexArrayDescriptors =
                (ParameterDescriptor[]) info.GetValue("_indexArrayDescriptors", typeof (ParameterDescriptor[]));
        }

        /// <summary>
        /// Runs once the serialized graph is complete and sets IsMonotonicRestricted on every index
        /// array's descriptor. The public constructor does not set this flag.
        /// </summary>
        [OnDeserialized]
        private void EnsureIndicesAreMonotonicRestricted(StreamingContext context)
        {
            Array.ForEach(_indexArrayDescriptors, indexDesc => ((IArrayDescriptor)indexDesc.DataTypeDescriptor).IsMonotonicRestricted = true);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_outputArrayDescriptor", _outputArrayDescriptor);
            info.AddValue("_indexArrayDescriptors", _indexArrayDescriptors);
            info.AddValue("_indexInputParameterNames", _inputParameterNames);
        }

        public ParameterName Name
        {
            get { return _outputArrayDescriptor.Name; }
        }

        public int IndexCount
        {
            get { return _indexArrayDescriptors.Length; }
        }

        public ParameterDescriptor OutputArrayDescriptor
        {
            get { return _outputArrayDescriptor; }
        }

        public ParameterDescriptor[] IndexArrayDescriptors
        {
            get { return _indexArrayDescriptors; }
        }

        public ParameterName[] InputParameterNames
        {
            get { return _inputParameterNames; }
        }

        /// <summary>
        /// Builds a new array on each call, with the output array first and then the index arrays
        /// in order. For example, two index arrays give a length of 3.
        /// </summary>
        public ParameterDescriptor[] LookupTableArrayDescriptors
        {
            get
            {
                var arrayDescriptors = new ParameterDescriptor[1 + _indexArrayDescriptors.Length];
                arrayDescriptors[0] = _outputArrayDescriptor;
                for (int i = 0; i < _indexArrayDescriptors.Length; i++)
                {
                    arrayDescriptors[i + 1] = _indexArrayDescriptors[i];
                }
                return arrayDescriptors;
            }
        }


        /// <summary>
        /// Compares the output array size with the product of all index array sizes. Example: index
        /// sizes 4 and 5 give 20, so an output of 20 is false and an output of 3 is true. With no
        /// index arrays the product is 1.
        /// </summary>
        public bool IsRangeIndexing
        {
            get
            {
                int tableSize = 1;
                foreach (ParameterDescriptor arrayDescriptor in _indexArrayDescriptors)
                {
                    tableSize *= ((IArrayDescriptor)arrayDescriptor.DataTypeDescriptor).Size;
                }
                return ((IArrayDescriptor)_outputArrayDescriptor.DataTypeDescriptor).Size != tableSize;
            }
        }

        /// <summary>
        /// Returns true if any of the arrays are hidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                // Covers the output array and every index array.
                foreach (ParameterDescriptor arrayDescriptor in LookupTableArrayDescriptors)
                {
                    if( arrayDescriptor.IsHidden )
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public bool AllowSettingsCreationFromDefaultValues
        {
            // Example: the table is a setting because one index array is. That index array has an
            // initial value and the output array is not a setting, so the result is true. If that
            // index array had no initial value, the result would be false.
            get {
                //default constant values are not supported for multiparameter arrays of lookup tables
                //if the output or input is settings only then the parameter must be in the settings file to be set. 
                return IsSetting && 
                    (!_outputArrayDescriptor.IsSetting || _outputArrayDescriptor.InitialValue != null) &&
                    _indexArrayDescriptors.Where(array => array.IsSetting).All(array => array.InitialValue != null);
            }
        }

        public bool IsSetting
        {
            get
            {
                // True if the output array or any index array is a setting.
                return _outputArrayDescriptor.IsSetting || _indexArrayDescriptors.Any(arrayDescriptor => arrayDescriptor.IsSetting);
            }
        }

        public override string ToString()
        {
            return _outputArrayDescriptor.Name.DisplayName;
        }

        public override int GetHashCode()
        {
            // Only the output array's name feeds the hash. Equals requires that name to match, so
            // equal tables hash alike.
            return _outputArrayDescriptor.Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var descriptor = obj as LookupTableDescriptor;
            if (descriptor == null)
            {
                // A non-lookup-table argument falls back to Object.Equals.
                return base.Equals(obj);
            }
            else
            {
                if (!_outputArrayDescriptor.Name.Equals(descriptor._outputArrayDescriptor.Name))
                {
                    return false;
                }

                if (!Equals(_outputArrayDescriptor, descriptor._outputArrayDescriptor))
                {
                    return false;
                }

                // Only the counts of input names are compared here, not the names themselves.
                if (_inputParameterNames.Length != descriptor._inputParameterNames.Length)
                {
                    return false;
                }

                // Each of the other table's index arrays is looked up in this table by display
                // name, so order does not matter, and its array data type must compare equal.
                for (int i = 0; i < descriptor._indexArrayDescriptors.Length; i++)
                {
                    IArrayDescriptor arrayDescriptor = GetIndexArray(descriptor._indexArrayDescriptors[i].Name.DisplayName);
                    if (arrayDescriptor == null)
                    {
                        return false;
                    }
                    if (!arrayDescriptor.Equals(descriptor._indexArrayDescriptors[i].DataTypeDescriptor))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        
        public void Compare(LookupTableDescriptor otherDescriptor, ISidDifferencesCallback sidDifferencesCallback)
        {
	        // Per-array differences go to a local callback and are merged at the end. The caller's
	        // callback is invoked at most once, with duplicate difference types removed.
	        var compareCallback = new SidDifferenceCallback();
            var diffTypes = new List<ParameterDifferenceType>();
	        // A different number of index arrays counts as a data type difference, and no
	        // per-array comparison is made.
	        if (otherDescriptor.IndexArrayDescriptors.Length != IndexArrayDescriptors.Length)
	        {
                diffTypes.Add(ParameterDifferenceType.DataType);
	        }
	        else
	        {
	            int index = 0;
		        foreach (ParameterDescriptor arrayDescriptor in IndexArrayDescriptors)
		        {
		            ParameterDescriptor otherArrayDescriptor = otherDescriptor.IndexArrayDescriptors[index];

		            // Arrays are compared position by position. The first name mismatch records a
		            // data type difference and stops the loop.
		            if(Equals(arrayDescriptor.Name, otherArrayDescriptor.Name))
		            {
		                arrayDescriptor.Compare(otherArrayDescriptor, compareCallback);
		            }
		            else
		            {
		                diffTypes.Add(ParameterDifferenceType.DataType);
		                break;
		            }
                    index++;
                }
	        }

	        // A renamed output array is a data type difference; otherwise its own Compare reports
	        // the details.
	        if (Equals(OutputArrayDescriptor.Name, otherDescriptor.OutputArrayDescriptor.Name))
	        {
	            OutputArrayDescriptor.Compare(otherDescriptor.OutputArrayDescriptor, compareCallback);
	        }
	        else
	        {
	            diffTypes.Add(ParameterDifferenceType.DataType);
	        }

	        diffTypes.AddRange(compareCallback.Differences);
	        if (diffTypes.Count > 0)
	        {
	            sidDifferencesCallback.ParameterChanged(this, otherDescriptor, diffTypes.Distinct());
	        }
        }

        /// <summary>
        /// Checks run in a fixed order: output array dependencies, equal input and index counts,
        /// then for each index the input's existence, a matching data type and the index array's
        /// own dependencies. The first failure returns false, with a trace under category "SID" for
        /// the checks made here.
        /// </summary>
        internal bool HasValidDependencies(IDictionary parameterDescriptors)
        {
            // check that the output array has valid dependencies
            if (!_outputArrayDescriptor.ValidateDependencies(parameterDescriptors))
            {
                return false;
            }

            // check that each index array has valid dependencies
            if (_indexArrayDescriptors.Length != _inputParameterNames.Length)
            {
                Trace.WriteLine("Lookup table " + Name + " has an inconsistent count of inputs and index arrays", "SID");
                return false;
            }
            for (int i = 0; i < _indexArrayDescriptors.Length; i++)
            {
                if (!parameterDescriptors.Contains(_inputParameterNames[i]))
                {
                    Trace.WriteLine("Lookup table " + Name + " references undefined input " + _inputParameterNames[i], "SID");
                    return false;
                }

                // The input is looked up by ParameterName and cast to ParameterDescriptor, so the
                // dictionary must hold ParameterDescriptor values.
                if (!AreSameDataType(_indexArrayDescriptors[i], (ParameterDescriptor) parameterDescriptors[_inputParameterNames[i]]))
                {
                    Trace.WriteLine("Lookup table " + Name + " input type and array type aren't the same.", "SID");
                    return false;
                }

                if (!_indexArrayDescriptors[i].ValidateDependencies(parameterDescriptors))
                {
                    return false;
                }
            }

            return true;
        }

        private bool AreSameDataType(ParameterDescriptor indexArray, ParameterDescriptor inputParam)
	    {
            // Compares runtime types: the index array's element type against the input's data
            // type. When both parameters have an expression descriptor, the pair is accepted
            // whatever the types.
            return ((IArrayDescriptor)indexArray.DataTypeDescriptor).DataTypeDescriptor.GetType() ==
                inputParam.DataTypeDescriptor.GetType() || 
                ((indexArray.ExpressionDescriptor != null)&&(inputParam.ExpressionDescriptor != null));
	
	    }


        /// <summary>
        /// Returns the first index array with a matching display name, or null if none matches.
        /// </summary>
        private IArrayDescriptor GetIndexArray(string arrayName)
        {
            foreach (ParameterDescriptor arrayDescriptor in IndexArrayDescriptors)
            {   
                if (arrayDescriptor.Name.DisplayName == arrayName)
                {
                    return (IArrayDescriptor)arrayDescriptor.DataTypeDescriptor;
                }
            }
            return null;
        }

    }
}
