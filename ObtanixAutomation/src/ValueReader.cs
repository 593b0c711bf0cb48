/*
 * Reads a set of named parameters from a connected device and returns them as value records.
 * ValueReader resolves each requested name through a caller-supplied delegate into a parameter
 * map. It then asks its subclass for a SettingsSaver whose File is a private ValueStore and
 * advances that saver one setting at a time, each completion callback requesting the next. When
 * the saver reports nothing left, or the session starts reconnecting, the valuesRead action fires
 * once. ValueStore is the in-memory parameter document behind this: it keeps basic, array and
 * lookup-table parameters in three name-keyed maps and turns them into Value, ArrayValue or
 * LookupTableValue records when asked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Settings;
using Obtanix.Sid;

namespace Obtanix.Automation
{
    /// <summary>
    /// Defines methods and properties to help read parameter values synchronously.
    /// The inheritance structure of the class is as follows.
    /// 
    ///ValueReader.cs
    ///|
    ///|---- ArrayReader.cs
    ///|
    ///|---- LookupTableReader.cs
    ///|
    ///-- ScalarReader.cs
    /// 
    /// </summary>
    abstract class ValueReader
    {
        /// <summary>
        /// Reconnecting stores "Connection Lost" under this key, while the ValueStore getters look
        /// up errors by each requested name, so they match this entry only for a parameter whose
        /// name equals the key.
        /// </summary>
        private const string UnknowParameterNameFlag = "Unknown";
        
        /// <summary>
        /// Created with the reader and assigned as the saver's File; Values reads its results from
        /// here.
        /// </summary>
        private readonly ValueStore _valueStore = new ValueStore();
        private readonly SettingsSaver _valueSaver;
        /// <summary>
        /// Filled by addParameter with the names that resolve; if it stays empty, reading never
        /// starts.
        /// </summary>
        private readonly Dictionary<ParameterName, object> _parameters = new Dictionary<ParameterName, object>();
        /// <summary>
        /// Per-name error texts filled by addParameter and Reconnecting and passed to the getters,
        /// where an entry for a name takes precedence over any stored value.
        /// </summary>
        private readonly IDictionary<string, string> _errorMsgs = new Dictionary<string, string>();
        private readonly ISession _session;
        private readonly Action _valuesRead;
        /// <summary>
        /// Counts every requested name, including ones that did not resolve, so it can exceed the
        /// number of parameters actually read.
        /// </summary>
        private readonly int _requestedCount;
        private readonly string[] _parameterNames;
        /// <summary>
        /// Set when valuesRead fires; later saver callbacks return early, so valuesRead fires only
        /// once after reading starts.
        /// </summary>
        private bool _valuesSignalled;
        /// <summary>
        /// Subclass hooks: build the saver for the resolved parameters, shape the results from the
        /// store, and record a read that failed.
        /// </summary>
        protected abstract SettingsSaver GetSettingsSaver(IDictionary parameters, 
            IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory);
        protected abstract ICollection GetValues(ValueStore valueStore, 
            string[] parameterNames, IDictionary<string, string> errorMsgs);
        protected abstract void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName);

        /// <summary>
        /// Resolves one name and receives the shared parameter and error maps to record its outcome
        /// in.
        /// </summary>
        internal delegate void AddParameterDelegate(string parameterName,
            Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, 
            IDictionary<string, string> errorMsgs);

        /// <summary>
        /// Order matters: validate and resolve every name, stop early when none resolved, build the
        /// saver, check the connection, subscribe to Reconnecting, then start the first read.
        /// </summary>
        internal ValueReader(string[] parameterNames, IParameterDocument parameterDocument, 
            Action valuesRead, AddParameterDelegate addParameter, 
            IApplicationProtocolFactory applicationProtocolFactory)
        {
            _session = parameterDocument.Session;
            _valuesRead = valuesRead;
            _requestedCount = parameterNames.Length;
            _parameterNames = parameterNames;

            foreach (string parameterName in parameterNames)
            {
                // A null or empty name throws even if earlier names were already resolved, and no
                // reader is returned.
                if (string.IsNullOrEmpty(parameterName))
                {
                    throw new ArgumentException("One or more parameter names are null.");
                }
                addParameter(parameterName, _parameters, parameterDocument, _errorMsgs);
            }

            // When no name resolves to a parameter, valuesRead fires right away and construction
            // stops there.
            if (_parameters.Count == 0)
            {
                _valuesRead();
                return;
            }

            // Built only when at least one parameter resolved; its File must be set before the
            // first SaveNextSetting call.
            _valueSaver = GetSettingsSaver(_parameters, parameterDocument, applicationProtocolFactory);
            _valueSaver.File = _valueStore;

            // The connection check comes after the saver is built, so a disconnected session
            // throws only at this point.
            if (!_session.IsConnected)
            {
                throw new InvalidOperationException("Device is not connected.");
            }
            // Subscribing before the first read means a reconnect during any step ends the read.
            _session.Reconnecting += Reconnecting;
            // Starts the chain; each step's completion comes back through ValueRead, which
            // requests the next step.
            _valueSaver.SaveNextSetting(ValueRead);

        }

        public ICollection Values
        {
            // Rebuilt through the subclass's GetValues on every access, so it reflects whatever
            // the store holds at that moment.
            get { return GetValues(_valueStore, _parameterNames, _errorMsgs); }
        }

        public int RequestedCount
        {
            get
            {
                // Example: three names requested with one unresolved still gives 3 here.
                return _requestedCount;
            }
        }

        private void ValueRead(bool successful, ParameterName name)
        {
            // Ignores callbacks that arrive after a reconnect or completion has already fired
            // valuesRead.
            if (_valuesSignalled)
            {
                return;
            }
            if (!successful)
            {
                // A failed read is handed to the subclass hook, which gets the store and parameter
                // map to record that name.
                AddSetting(_valueStore, _parameters, name);
            }
            // When SaveNextSetting returns false, reading is treated as finished. Example: with
            // two parameters, the first callback starts the second read, and the second callback
            // gets false and signals.
            if (!_valueSaver.SaveNextSetting(ValueRead))
            {
                SignalValuesRead(_session);
            }
        }

        /// <summary>
        /// A reconnect ends the read early; parameters not yet read stay unvalued in the store.
        /// </summary>
        private void Reconnecting(ISession session)
        {
            _errorMsgs.Add(UnknowParameterNameFlag, "Connection Lost");
            SignalValuesRead(session);
        }

        private void SignalValuesRead(ISession session)
        {
            // Unsubscribes first, so Reconnecting cannot run again for this reader and cannot add
            // the same error key a second time.
            session.Reconnecting -= Reconnecting;
            _valuesSignalled = true;
            _valuesRead();
        }
    }

    /// <summary>
    /// In-memory parameter document that receives values read from the device. It keeps basic,
    /// array and lookup-table parameters in separate maps keyed by name. Members outside these
    /// reader and writer paths throw NotImplementedException.
    /// </summary>
    class ValueStore: Obtanix.DataAccess.ISettingsFile, ISearchableParameterDocument, IParameterDocument, IDisposable
    {
        #region  Object helper getters for Automation users

        /// <summary>
        /// Returns exactly one Value per requested name, in request order. An error message for the
        /// name wins; otherwise a missing or unvalued parameter gives a "not available" message;
        /// otherwise the text value is converted by its basic data type descriptor and stamped with
        /// the parameter's update time. Example: for A valued and B with an error, the result is
        /// [A's data, (now, B's error, null)].
        /// </summary>
        internal ICollection<Value> GetValues(string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            List<Value> values = new List<Value>();
            foreach(string parameterName in parameterNames)
            {
                Value value = null;
                IBasicParameter basicParameter = null;

                // Parameters are looked up by ParameterName, while errorMsgs is keyed by the raw
                // string.
                ParameterName paramName = new ParameterName(parameterName);
                if (_basicParameters.ContainsKey(paramName))
                {
                    basicParameter = _basicParameters[paramName];
                }
                if (errorMsgs.ContainsKey(parameterName))
                {
                    value = new Value(DateTime.Now, errorMsgs[parameterName], null);
                }
                else if ((basicParameter == null) || !basicParameter.IsValued)
                {
                    value = new Value(DateTime.Now, "Value for " + parameterName + " not available.", null);
                }
                else
                {
                    // The descriptor is cast to IBasicDataTypeDescriptor and the converted result
                    // to IConvertible, so only basic types reach this branch.
                    object primitiveValue = 
                        ((IBasicDataTypeDescriptor)basicParameter.Descriptor.DataTypeDescriptor)
                        .ConvertToPrimitive(basicParameter.TextValue);

                    value = new Value(basicParameter.ValueUpdatedTime, string.Empty, 
                        (IConvertible)primitiveValue);
                }
                values.Add(value);
            }
            return values.ToArray();
        }

        /// <summary>
        /// Same precedence as GetValues, except the array's text value is converted element by
        /// element by its compound data type descriptor.
        /// </summary>
        internal ICollection<ArrayValue> GetArrayValues(string[] parameterNames, 
            IDictionary<string, string> errorMsgs)
        {
            List<ArrayValue> values = new List<ArrayValue>();
            foreach(string parameterName in parameterNames)
            {
                ArrayValue value = null;
                IArrayParameter arrayParameter = null;

                ParameterName paramName = new ParameterName(parameterName);
                if (_arrayParameters.ContainsKey(paramName))
                {
                    arrayParameter = _arrayParameters[paramName];
                }
                if (errorMsgs.ContainsKey(parameterName))
                {
                    value = new ArrayValue(DateTime.Now, errorMsgs[parameterName], null);
                }
                else if ((arrayParameter == null) || !arrayParameter.IsValued)
                {
                    value = new ArrayValue(DateTime.Now, "Value for " + parameterName + " not available.", null);
                }
                else
                {
                    object[] primitiveValues = 
                        ((ICompoundDataTypeDescriptor)arrayParameter.Descriptor.DataTypeDescriptor)
                        .ConvertToPrimitive(arrayParameter.TextValue);

                    value = new ArrayValue(arrayParameter.ValueUpdatedTime, string.Empty, 
                        (IConvertible[])primitiveValues);
                }
                values.Add(value);
            }
            return values.ToArray();
        }

        /// <summary>
        /// Same precedence as GetValues; a valued table is converted into one primitive array per
        /// index array plus an output array.
        /// </summary>
        internal ICollection<LookupTableValue> GetLookupTableValues(string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            List<LookupTableValue> values = new List<LookupTableValue>();
            foreach(string parameterName in parameterNames)
            {
                LookupTableValue value = null;
                LookupTableParameter table = null;

                ParameterName paramName = new ParameterName(parameterName);
                if(_lookupTableParameters.ContainsKey(paramName))
                {
                    table = _lookupTableParameters[paramName];
                }
                if (errorMsgs.ContainsKey(parameterName))
                {
                    value = new LookupTableValue(DateTime.Now, errorMsgs[parameterName], null, null);
                }
                else if ((table == null) || !table.IsValued)
                {
                    value = new LookupTableValue(DateTime.Now, 
                        "Value for " + parameterName + " not available.", null, null);
                }
                else
                {
                    //input arrays
                    IConvertible[][] inputArrays = new IConvertible[table.IndexArrays.Length][];
                    // i pairs each index array descriptor with IndexArrays[i], so the two must
                    // match in count and order. Example: two index descriptors fill inputArrays[0]
                    // and inputArrays[1].
                    int i = 0;
                    foreach (ParameterDescriptor inputArrayDescriptor in table.Descriptor.IndexArrayDescriptors)
                    {
                        inputArrays[i] = ((ICompoundDataTypeDescriptor)inputArrayDescriptor.DataTypeDescriptor).
                            ConvertToPrimitive(table.IndexArrays[i].TextValue);
                        i++;
                    }
                    //output array
                    IConvertible[] outputArray = new IConvertible[table.OutputArray.Size];
                    // The output array is converted from the table's output text value by the
                    // output array descriptor.
                    outputArray = ((ICompoundDataTypeDescriptor)table.Descriptor.OutputArrayDescriptor.DataTypeDescriptor).
                        ConvertToPrimitive(table.OutputArray.TextValue);
                    
                    // Lookup-table results are stamped with the current time, not with a stored
                    // update time.
                    value = new LookupTableValue(DateTime.Now, string.Empty, inputArrays, outputArray);
                }
                values.Add(value);
            }
            return values.ToArray();
        }
        #endregion

        /// <summary>
        /// Storage by parameter kind; GetIParameter searches these maps in the order basic, array,
        /// table.
        /// </summary>
        Dictionary<ParameterName, IBasicParameter> _basicParameters = new Dictionary<ParameterName, IBasicParameter>();
        Dictionary<ParameterName, IArrayParameter> _arrayParameters = new Dictionary<ParameterName, IArrayParameter>();
        Dictionary<ParameterName, LookupTableParameter> _lookupTableParameters = new Dictionary<ParameterName, LookupTableParameter>();
        /// <summary>
        /// One scheduler per store, returned by the ParameterWriteScheduler property.
        /// </summary>
        ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();

        /// <summary>
        /// Returns an existing basic parameter stored under the derived name; otherwise it builds
        /// one from the setting form of the descriptor as a bit field, a computed setting or a
        /// structure field. A bit field needs its base parameter already in the basic map, since
        /// the indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        public IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor)
        {
            IParameter parameter;
            if (_basicParameters.ContainsKey(derivedDescriptor.Name))
            {
                parameter = _basicParameters[derivedDescriptor.Name];
            }
            else
            {
                ParameterDescriptor baseDescriptor = (derivedDescriptor.IsSetting) ? derivedDescriptor : derivedDescriptor.ToSettingDescriptor;
                if (baseDescriptor.IsBitField)
                {
                    parameter = ParameterBuilder.CreateBitFieldParameter(baseDescriptor,_basicParameters[baseDescriptor.BitFieldBaseParameterName] as INumericParameter);
                }
                else if (baseDescriptor.IsComputed)
                {
                    parameter = ParameterBuilder.CreateSettingParameter(baseDescriptor, this, null);
                }
                else
                {
                    parameter = ParameterBuilder.CreateStructureFieldParameter(baseDescriptor, this);
                }
                // Stored under the created parameter's own name; Dictionary.Add throws if that
                // name is already present.
                _basicParameters.Add(parameter.Name, (IBasicParameter)parameter);
            }
            return parameter;
        }

        public IParameter AddSetting(ParameterDescriptor descriptor, ISidDocument sidDocument)
        {
            // The setting is created without an initial value.
            return AddSetting(descriptor, null, sidDocument);
        }

        /// <summary>
        /// An existing basic or array parameter is returned unchanged and the value is ignored; the
        /// lookup-table map is not checked. A new parameter is built from the setting form of the
        /// descriptor, stamped with the current time and stored by kind; a null result, or a kind
        /// that is neither basic nor array, is returned without being stored.
        /// </summary>
        public IParameter AddSetting(ParameterDescriptor descriptor, TextValue value, ISidDocument sidDocument)
        {
            IParameter parameter;
            if (_basicParameters.ContainsKey(descriptor.Name))
            {
                parameter = _basicParameters[descriptor.Name];
            }
            else if(_arrayParameters.ContainsKey(descriptor.Name))
            {
                parameter = _arrayParameters[descriptor.Name];
            }
            else
            {
                parameter = ParameterBuilder.CreateSettingParameter(
                    (descriptor.IsSetting) ? descriptor : descriptor.ToSettingDescriptor,
                    this, value);

                if (parameter != null)
                {
                    ((IUpdateValue)parameter).ValueUpdatedTime = DateTime.Now;
                    if (parameter is IBasicParameter)
                    {
                        _basicParameters.Add(parameter.Name, (IBasicParameter)parameter);
                    }
                    else if (parameter is IArrayParameter)
                    {
                        _arrayParameters.Add(parameter.Name, (IArrayParameter)parameter);
                    }
                }
            }
            return parameter;
        }

        public IParameter AddSetting(Obtanix.Sid.Descriptors.LookupTableDescriptor descriptor)
        {
            // Builds the table without output or index values.
            return AddSetting(descriptor, null, null);
        }

        public IParameter AddSetting(LookupTableDescriptor tableDescriptor, TextValue outputValue, IList<TextValue> indexValues)
        {
            // An existing table is returned unchanged and the supplied values are ignored.
            LookupTableParameter parameter;
            if (_lookupTableParameters.ContainsKey(tableDescriptor.Name))
            {
                parameter = _lookupTableParameters[tableDescriptor.Name];
            }
            else
            {
                parameter = CreateLookupTableParameter(tableDescriptor, outputValue, indexValues);
                if (parameter != null)
                {
                    parameter.ValueUpdatedTime = DateTime.Now;
                    _lookupTableParameters.Add(parameter.Name, parameter);
                }
            }
            return parameter;
        }

        private LookupTableParameter CreateLookupTableParameter(LookupTableDescriptor tableDescriptor, TextValue outputValue, 
            IList<TextValue> indexValues)
        {
            // If either the output value or the index values are null, the table is built without values.
            if ((outputValue == null) || (indexValues == null))
            {
                // The index array has one null entry per index descriptor. Example: two index
                // descriptors give a TextValue[2] with both entries null.
                return ParameterBuilder.CreateLookupTableParameter(tableDescriptor, this, null, new TextValue[tableDescriptor.IndexArrayDescriptors.Length]);
            }
            return ParameterBuilder.CreateLookupTableParameter(tableDescriptor, this, 
                outputValue, indexValues);
        }

        public IParameter AddSetting(Obtanix.Sid.Descriptors.StructureParameterDescriptor descriptor)
        {
            throw new NotImplementedException();
        }

        public IParameter AddSetting(Obtanix.Sid.Descriptors.StructureParameterDescriptor descriptor, TextValue value)
        {
            throw new NotImplementedException();
        }

        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Removes the name from all three maps; Dictionary.Remove on an absent key does nothing.
        /// </summary>
        public void RemoveSetting(ParameterName name)
        {
            _basicParameters.Remove(name);
            _arrayParameters.Remove(name);
            _lookupTableParameters.Remove(name);
        }

        public IParameter GetIParameter(ParameterName paramName)
        {
            IBasicParameter parameter;
            // The conditional binds more loosely than ??, so a basic match is returned, else the
            // array parameter, else the table, else null.
            return _basicParameters.TryGetValue(paramName, out parameter) ? parameter : (IParameter)GetArrayParameter(paramName) ?? GetTableParameter(paramName);
        }

        public void AssociateWith(ISidDocument sidDocument)
        {
            throw new NotImplementedException();
        }

        public string SidSpecification
        {
            get { throw new NotImplementedException(); }
        }

        public Obtanix.Sid.ApplicationIdentifier SidIdentifier
        {
            get { throw new NotImplementedException(); }
        }

        public string ApplicationDescription
        {
            get { throw new NotImplementedException(); }
        }

        public bool StrictSpecificationCompatibility
        {
            get { throw new NotImplementedException(); }
        }

        public bool PartialSettingsCreationAllowed
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsPartial
        {
            get { throw new NotImplementedException(); }
        }

        public string Notes
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        #region IParameterDocument Member
        public IBasicParameter Parameter(ParameterName paramName)
        {
            // Reads only the basic map, and the indexer throws KeyNotFoundException for an absent
            // name.
            return _basicParameters[paramName];
        }

        public IBasicParameter Parameter(ParameterDescriptor paramDesc)
        {
            // Creates or reuses the setting, then reads it back from the basic map, so only
            // descriptors that yield a basic parameter can be fetched this way.
            IParameter parameter = AddSetting(paramDesc, null);
            return Parameter(parameter.Name);
        }

        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
        {
            throw new NotImplementedException();
        }

        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
        {
            throw new NotImplementedException();
        }

        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
        {
            throw new NotImplementedException();
        }

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            throw new NotImplementedException();
        }

        public LookupTableParameter GetTableParameter(ParameterName tableName)
        {
            // Returns null for an absent name, which lets GetIParameter fall through to the next
            // map.
            if (_lookupTableParameters.ContainsKey(tableName))
                return _lookupTableParameters[tableName];

            return null;
        }

        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            // Returns null for an absent name, so GetIParameter can go on to the table map.
            if (_arrayParameters.ContainsKey(arrayName))
                return _arrayParameters[arrayName];

            return null;
        }

        public bool HasChanged
        {
            get { throw new NotImplementedException(); }
        }

        public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO, Action<string> lockIODisabled)
        {
            throw new NotImplementedException();
        }

        public void Save(Action saveFinished, Action<string> saveFailed, System.ComponentModel.ISynchronizeInvoke synchronizeObject)
        {
            throw new NotImplementedException();
        }

        public void SaveValues(Action saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSaveValues, Action<string> saveValuesDisabled, System.ComponentModel.ISynchronizeInvoke synchronizeObject)
        {
            throw new NotImplementedException();
        }

        public void CancelSave()
        {
            throw new NotImplementedException();
        }

        public ISidDocument SidDocument
        {
            get { throw new NotImplementedException(); }
        }

        public ISession Session
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsCompatibleWithSession(ISession session)
        {
            throw new NotImplementedException();
        }

        public IEventStatusParameter GetEventStatusParameter(ParameterName name)
        {
            throw new NotImplementedException();
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            throw new NotImplementedException();
        }

        StructureParameter IParameterDocument.GetStructureParameter(ParameterName name)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region ISettingsFile Members

        public event Obtanix.DataAccess.ChangeStatusEventHandler Changed;

        public Obtanix.DataAccess.IDeviceSettings GetSettingsForRead()
        {
            throw new NotImplementedException();
        }

        public Obtanix.DataAccess.IDeviceSettings GetSettingsForWrite()
        {
            throw new NotImplementedException();
        }

        public Obtanix.DataAccess.DesignedDeviceApplication DesignedDeviceApplication
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsAssociatedWithDevice(Obtanix.DataAccess.DeviceName deviceName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ISearchableParameterDocument Members

        public string[] SearchValue(string searchExpression, System.Text.RegularExpressions.RegexOptions options, Obtanix.Sid.Descriptors.ParameterName parameterName)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ISearchableParameterDocument Members


        public bool SupportsLockIO
        {
            // Reports false, consistent with LockIO throwing here.
            get { return false; }
        }

        public bool SupportsSaveValues
        {
            // Reports false, consistent with SaveValues throwing here.
            get { return false; }
        }

        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public ParameterWriteScheduler ParameterWriteScheduler
        {
            // Returns the same scheduler instance on every call.
            get { return _parameterWriteScheduler; }
        }

        public string LockIOConfirmationMessage
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
