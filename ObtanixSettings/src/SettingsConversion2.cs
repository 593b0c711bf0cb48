/*
 * Adapts a version-2 conversion library to the base conversion run. RunConversion hands this
 * object to the library's Convert, and the library calls back into the Source*, Target* and
 * AddTarget* members. Source members wrap parameters read from the original settings file. Target
 * members resolve a target descriptor by name and wrap the existing target parameter. AddTarget*
 * members create target parameters, creating any required base parameters first, and then write
 * values through the Target* wrapper classes. Each AddTarget* member throws System.Exception when
 * the descriptor kind or the number of values does not match the target document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
	public class SettingsConversion2 : SettingsConversion, ISettingsAccess2
	{
        /// <summary>
        /// Set by the constructor and cleared by Dispose; CanConvert returns false while it is
        /// null.
        /// </summary>
        private ISettingsConversionLibrary2 _conversionLibrary;
        public SettingsConversion2(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor,
            string settingsConversionDirectory, ISynchronizeInvoke synchronizer, ISettingsConversionLibrary2 conversionLibrary)
            : base(targetSidDocument, originalSettings, settingsEditor, settingsConversionDirectory, synchronizer)
        {
            _conversionLibrary = conversionLibrary;
        }

        /// <summary>
        /// The base is disposed before the library reference is dropped. After that, CanConvert
        /// reports false.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _conversionLibrary = null;
        }

        public override bool CanConvert
        {
            get
            {
                // Three checks, short-circuited in order: a library is present, its specification
                // equals the target document's, and it accepts the source file's SID
                // specification.
                return (_conversionLibrary != null) && _conversionLibrary.Specification.Equals(TargetSidDocument.Specification)
                    && _conversionLibrary.CanConvertFrom(SourceSettings.SidSpecification);
            }
        }

        protected override void RunConversion()
        {
            try
            {
                // The library reads and writes settings through this object's members and reports
                // through UserMessages. FinishSettingsConversion runs only if Convert returns
                // normally. Any exception from either call is routed to SignalConversionFailed
                // instead of propagating.
                _conversionLibrary.Convert(SourceSettings.SidSpecification, this, UserMessages);
                FinishSettingsConversion();
            }
            catch (System.Exception exception)
            {
                SignalConversionFailed(exception);
            }
        }

		/// <summary>
		/// The name goes to GetOriginalSetting as a plain string, while the Target* lookups wrap it
		/// in ParameterName first.
		/// </summary>
		public IBasicSetting1 SourceBasicSetting(string name)
		{
			return new SourceBasicSetting1(GetOriginalSetting(name) as IBasicParameter);
		}


        public IBasicSetting1 TargetBasicSetting(string name)
        {
            // The descriptor is resolved first, and the existing target parameter is fetched with
            // the flag false; the structure lookup passes true.
            return new TargetBasicSetting1(GetTargetSetting(GetTargetDescriptor(new ParameterName(name)), false) as IBasicParameter);
        }

		/// <summary>
		/// The name must resolve to a ParameterDescriptor, otherwise this throws. Base parameters
		/// are added before the parameter itself, and the value is then written through
		/// TargetBasicSetting1.
		/// </summary>
		public void AddTargetBasicSetting(string name, IConvertible value)
		{
            IParameterDescriptor descriptor = GetTargetDescriptor(new ParameterName(name));
            if (!(descriptor is ParameterDescriptor))
                throw new System.Exception(string.Format("ISettingsAccess.AddTargetBasicSetting: " + 
                    "{0} is not a basic setting", descriptor.Name));

            ParameterDescriptor pDescriptor = descriptor as ParameterDescriptor;

            // For example, a derived bit field whose base resolves to a ParameterDescriptor is
            // handled entirely by AddBase, which returns true and skips the computed branch. A
            // derived, computed, non-bit-field parameter instead gets its computed base added with
            // the target document.
            if (pDescriptor.IsDerived && !AddBase(pDescriptor))
            {
                if (pDescriptor.IsComputed)
                    TargetSettings.AddSetting((ParameterDescriptor)GetTargetDescriptor(pDescriptor.ComputedBaseParameterName), TargetSidDocument);
            }
            var pParameter = new TargetBasicSetting1(TargetSettings.AddSetting(pDescriptor, null) as IBasicParameter);
            pParameter.Value = value;
		}


		public IArraySetting1 SourceArraySetting(string name)
		{
			return new SourceArraySetting(GetOriginalSetting(name) as IArrayParameter);
		}

        public IArraySetting1 TargetArraySetting(string name)
        {
            return new TargetArraySetting1(GetTargetSetting(GetTargetDescriptor(new ParameterName(name)), false) as IArrayParameter);
        }

		/// <summary>
		/// The descriptor must be a ParameterDescriptor whose data type is an array descriptor.
		/// </summary>
		public void AddTargetArraySetting(string name, IEnumerable<IConvertible> values)
		{
            IParameterDescriptor descriptor = GetTargetDescriptor(new ParameterName(name));

            if (!(descriptor is ParameterDescriptor) || !(((ParameterDescriptor)descriptor).DataTypeDescriptor is IArrayDescriptor))
                throw new System.Exception(string.Format("ISettingsAccess.AddTargetArraySetting: " +
                "{0} is not an array", descriptor.Name));

		    var pDescriptor = descriptor as ParameterDescriptor;

		    // The parameter is added before the length check, so a wrong length throws after the
		    // target parameter already exists.
		    var arrayParameter = TargetSettings.AddSetting(pDescriptor, null) as IArrayParameter;

		    // For example, a 4-element array given 3 values throws here. The sequence is
		    // enumerated once to count it and again by SetValue, so it must be re-enumerable.
		    if (values.Count() != arrayParameter.Size)
                throw new System.Exception(string.Format("ISettingsAccess.AddTargetArraySetting: " +
                "The values length for {0} is incorrect", pDescriptor.Name));

		    TargetArraySetting1 arraySettings = new TargetArraySetting1(arrayParameter);

		    // Writes the values starting at element 0.
		    arraySettings.SetValue(values);
		}

        /// <summary>
        /// A structure parameter gets a structure wrapper and a logic manager parameter gets a
        /// logic-manager wrapper; any other kind returns null.
        /// </summary>
        public IStructureSetting1 SourceStructureSetting(string name)
        {
            var setting = GetOriginalSetting(name);
            if (setting is StructureParameter)
                return new SourceStructureSetting1(setting as StructureParameter, SourceSettings);
            if (setting is LogicManagerParameter)
                return new SourceLogicManagerSetting1(setting as LogicManagerParameter);

            return null;
        }

        public IStructureSetting1 TargetStructureSetting(string name)
		{
            var setting = GetTargetSetting(GetTargetDescriptor(new ParameterName(name)), true);
            if (setting is StructureParameter)
                return new TargetStructureSetting1(setting as StructureParameter, TargetSettings);
            if (setting is LogicManagerParameter)
                return new TargetLogicManagerSetting1(setting as LogicManagerParameter);

            return null;
		}
        
		/// <summary>
		/// Accepts a structure or a logic manager descriptor and throws for anything else.
		/// </summary>
		public void AddTargetStructureSetting(string name, IDictionary<string, IConvertible> fieldValues)
		{
		    IParameterDescriptor descriptor = GetTargetDescriptor(new ParameterName(name));
		    if (!(descriptor is StructureParameterDescriptor) && !(descriptor is LogicManagerDescriptor))
            {
                throw new System.Exception(string.Format("ISettingsAccess.AddTargetStructureSetting: " +
                "{0} is neither a structure nor a logic manager ", descriptor.Name));   
            }

            if (descriptor is StructureParameterDescriptor)
            {
                StructureParameterDescriptor pDescriptor = descriptor as StructureParameterDescriptor;
                // The dictionary must have exactly one entry per structure field; its keys are
                // used as field names when the values are written below.
                if (fieldValues.Count != pDescriptor.DataType.Fields.Count)
                    throw new System.Exception(string.Format("ISettingsAccess.AddTargetStructureSetting: " +
                    "The fieldValues length for {0} is incorrect", pDescriptor.Name));

                var structParam = TargetSettings.AddSetting(pDescriptor) as StructureParameter;

                // Every field parameter is added, with its bit-field base first when the field is
                // derived, before any value is written. This lets Field find each one by name.
                foreach (ParameterDescriptor fieldDescriptor in pDescriptor.FieldParameterDescriptors)
                {
                    // Only the bit-field base is handled here, and the result of AddBase is not
                    // used.
                    if (fieldDescriptor.IsDerived)
                        AddBase(fieldDescriptor);

                    TargetSettings.AddSetting(fieldDescriptor, null);
                }

                foreach (KeyValuePair<string, IConvertible> pair in fieldValues)
                    new TargetStructureSetting1(structParam, TargetSettings).Field(pair.Key).Value = pair.Value;
            }
            else if (descriptor is LogicManagerDescriptor)
            {
                var lmDescriptor = descriptor as LogicManagerDescriptor;
                var lmParam = TargetSettings.AddSetting(lmDescriptor) as LogicManagerParameter;
                // A logic manager requires exactly 10 entries, checked after its parameter has
                // been added.
                if (fieldValues.Count != 10)
                    throw new System.Exception(string.Format("ISettingsAccess.AddTargetStructureSetting: " +
                    "The fieldValues length for {0} is incorrect", descriptor.Name));

                foreach (KeyValuePair<string, IConvertible> pair in fieldValues)
                    new TargetLogicManagerSetting1(lmParam).Field(pair.Key).Value = pair.Value;
            }
		}

        /// <summary>
        /// Returns true only when the descriptor is a bit field and its base name resolves to a
        /// ParameterDescriptor, in which case that base parameter is added. Otherwise nothing is
        /// added and it returns false.
        /// </summary>
        private bool AddBase(ParameterDescriptor parameterDescriptor)
        {
            if (parameterDescriptor.IsBitField)
            {
                ParameterName baseParameterDesscriptor = parameterDescriptor.BitFieldBaseParameterName;
                var bitFieldBase = GetTargetDescriptor(baseParameterDesscriptor);
                if (bitFieldBase is ParameterDescriptor)
                {
                    TargetSettings.AddSetting(bitFieldBase as ParameterDescriptor, null);
                    return true;
                }
            }
            return false;
        }

        public ILookupTableSetting1 SourceLookupTableSetting(string name)
		{
			return new SourceLookupTableSetting1(GetOriginalSetting(name) as LookupTableParameter);
		}

		public ILookupTableSetting1 TargetLookupTableSetting(string name)
		{
            return new TargetLookupTableSetting1(GetTargetSetting(GetTargetDescriptor(new ParameterName(name)), false) as LookupTableParameter);
		}

		/// <summary>
		/// Order of work: add the table parameter, check and write the output array, then check the
		/// number of index arrays and write each one.
		/// </summary>
		public void AddTargetLookupTableSetting(string name, IEnumerable<IConvertible> outputArrayValues, IDictionary<string, IEnumerable<IConvertible>> indexArrayValues)
		{
            IParameterDescriptor descriptor = GetTargetDescriptor(new ParameterName(name));
            if (!(descriptor is LookupTableDescriptor))
                throw new System.Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: " +
                "{0} is not a lookup table", descriptor.Name));

            LookupTableDescriptor pDescriptor = descriptor as LookupTableDescriptor;

            LookupTableParameter pParameter = TargetSettings.AddSetting(pDescriptor) as LookupTableParameter;
            TargetLookupTableSetting1 tableSetting = new TargetLookupTableSetting1(pParameter);

            // Count enumerates outputArrayValues, and SetValue enumerates it again.
            if (outputArrayValues.Count() != pParameter.OutputArray.Size)
                throw new System.Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: " +
                "The output array value length for {0} is incorrect", pParameter.OutputArray.Name));
            (tableSetting.OutputArray() as TargetArraySetting1).SetValue(outputArrayValues);

            // The dictionary must name as many index arrays as the descriptor declares.
            if (indexArrayValues.Count != pDescriptor.IndexCount)
                throw new System.Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: " +
                "The index array value length for {0} is incorrect", pDescriptor.Name));
            // Each entry is checked against the index array of its own name, then written by key;
            // a name the table lacks is refused by IndexArray.
            foreach (KeyValuePair<string, IEnumerable<IConvertible>> pair in indexArrayValues)
            {
                IArrayParameter tableIndex = Array.Find(pParameter.IndexArrays, index => index.Descriptor.Name.ToString() == pair.Key);
                if (tableIndex != null && pair.Value.Count() != tableIndex.Size)
                    throw new System.Exception(string.Format("ISettingsAccess.AddTargetLookupTableSetting: " +
                    "The index array value length for {0} is incorrect", tableIndex.Name));

                (tableSetting.IndexArray(pair.Key) as TargetArraySetting1).SetValue(pair.Value);
            }
		}

        #region ISettingsAccess2

        /// <summary>
        /// The notes and parameter-name members simply pass through to the source or target
        /// settings file.
        /// </summary>
        public string SourceNotes { get { return SourceSettings.Notes; } }
        public void SetTargetNotes(string notes) { TargetSettings.Notes = notes; }

        public ICollection<string> SourceSettingNames { get { return SourceSettings.GetParameterNames(); } }
        #endregion ISettingsAccess2
    }

    static class EnumerableExtensions
    {
        // Summary:
        // Gets the number of elements contained in a sequence.
        //
        // Parameters:
        //   source:
        //     A sequence that contains elements to be counted.
        //
        // Returns:
        //     The number of elements in the input sequence.
        public static int Count(this System.Collections.IEnumerable source)
        {
            // Walks the whole sequence. In this file it is what the Count() calls on sequences
            // resolve to, since System.Linq is not imported here.
            int result = 0;
            foreach (object o in source)
                result++;
            return result;
        }
    }
}
