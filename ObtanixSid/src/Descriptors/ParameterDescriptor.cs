/*
 * Describes one device parameter: its hierarchical name, communication properties or address,
 * access, data type, security levels, initial value, range limits, units, description,
 * non-volatile group and an optional expression that maps a base parameter's values onto this one.
 * Constructors check range limits against the data type; a computed non-array parameter has its
 * data type replaced with a single-precision float. After all descriptors are loaded,
 * ValidateDependencies looks up referenced parameters and rewrites constant range limits through
 * the expression. Deserialization accepts several stream layouts, and the OnDeserialized step
 * parses a string initial value once the data type has been restored. ParameterName stores names
 * as dot-separated parts with literal dots doubled, and RangeLimitDescriptorConverter lets
 * property grids show and rebuild range limits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{

    [Serializable]
    public class ParameterDescriptor : IParameterDescriptor, ISerializable
    {

        #region Serialization

        /// <summary>
        /// Runs after the whole object graph is deserialized, so _dataTypeDescriptor is ready to
        /// parse an initial value that was stored as a string rather than as a TextValue.
        /// </summary>
        [OnDeserialized]
        public void InitializeLegacyInitialValue(StreamingContext context)
        {
            if (!string.IsNullOrWhiteSpace(_deserializedInitialValue))
                _initialValue = _dataTypeDescriptor.CreateValue(_deserializedInitialValue);
        }

        /// <summary>
        /// Reads several stream layouts: missing entries fall back to other keys or keep the
        /// defaults below. The IsHidden result combines three separate sources.
        /// </summary>
        protected ParameterDescriptor(SerializationInfo info, StreamingContext context)
        {
            // These defaults apply when the matching entries are absent: not hidden and visible.
            bool accessUsingLegacyInterface = false;
            bool visible = true;
            bool isHidden = false;

            _name = (ParameterName)info.GetValue("_name", typeof(ParameterName));
            // Without "_communicationProperties", a nullable "_handle" entry is used; a null
            // handle leaves the properties null.
            if (info.Exists("_communicationProperties"))
            {
                _communicationProperties = (CommunicationProperties)info.GetValue("_communicationProperties", typeof(CommunicationProperties));
            }
            else
            {
                var handle = (uint?)info.GetValue("_handle", typeof(uint?));
                if (handle.HasValue)
                    _communicationProperties = new CommunicationProperties(handle.Value);
            }
            _address = (uint?)info.GetValue("_address", typeof(uint?));
            // If "_access" cannot be read as an AccessType, it is read as a LegacyAccessType and
            // converted, and the out flag then hides the parameter.
            if (!info.TryGet("_access", ref _access))
            {
                var legacyAccess = (LegacyAccessType)info.GetValue("_access", typeof(LegacyAccessType));
                _access = AccessTypeFunctions.FixLegacyAccessType(legacyAccess, out accessUsingLegacyInterface);
            }
            _readSecurityLevel = info.GetInt32("_readSecurityLevel");
            _writeSecurityLevel = info.GetInt32("_writeSecurityLevel");
            _minimum = (RangeLimitDescriptor)info.GetValue("_minimum", typeof(RangeLimitDescriptor));
            _maximum = (RangeLimitDescriptor)info.GetValue("_maximum", typeof(RangeLimitDescriptor));
            // Each optional entry is first found by scanning the info, so absent entries keep
            // their defaults instead of throwing.
            if (IsSerialized("IsHidden", info))
            {
                isHidden = info.GetBoolean("IsHidden");
            }
            if (IsSerialized("_userVisible", info))
            {
                visible = info.GetBoolean("_userVisible");
            }
            if (info.Exists("_expressionDescriptor"))
            {
                _expressionDescriptor = (ExpressionDescriptor)info.GetValue("_expressionDescriptor", typeof(ExpressionDescriptor));
            }

            _dataTypeDescriptor = (IDataTypeDescriptor)info.GetValue("_dataTypeDescriptor", typeof(IDataTypeDescriptor));

            // A TextValue is used directly; otherwise the string is kept until
            // InitializeLegacyInitialValue can parse it with the data type.
            if (info.CanGetValue("_initialValue", typeof(TextValue)))
            {
                _initialValue = (TextValue)info.GetValue("_initialValue", typeof(TextValue));
            }
            else
            {
                _deserializedInitialValue = info.GetString("_initialValue");
            }

            // Any one source hides the parameter: for example, _userVisible false with IsHidden
            // false still gives IsHidden true.
            IsHidden = accessUsingLegacyInterface || !visible || isHidden;
            _units = info.GetString("_units");
            _description = info.GetString("_description");
            _nonVolatileGroupId = info.GetUInt32("_nonVolatileGroupId");

            // Computed parameters read from a stream get the same float data type as ones built by
            // the constructor.
            FixComputedParamDataType();
        }

        /// <summary>
        /// Writes one layout only: "_handle" and "_userVisible" are never written, IsHidden holds
        /// the combined value, and the initial value is written as a TextValue.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_name", _name);
            info.AddValue("_communicationProperties", _communicationProperties);
            info.AddValue("_address", _address);
            info.AddValue("_access", _access);
            info.AddValue("IsHidden", IsHidden);
            info.AddValue("_dataTypeDescriptor", _dataTypeDescriptor);
            info.AddValue("_readSecurityLevel", _readSecurityLevel);
            info.AddValue("_writeSecurityLevel", _writeSecurityLevel);
            info.AddValue("_initialValue", _initialValue);
            info.AddValue("_minimum", _minimum);
            info.AddValue("_maximum", _maximum);
            info.AddValue("_units", _units);
            info.AddValue("_description", _description);
            info.AddValue("_nonVolatileGroupId", _nonVolatileGroupId);
            info.AddValue("_expressionDescriptor", _expressionDescriptor);
        }

        /// <summary>
        /// Determines if the specified entry exists in the serialization info.
        /// </summary>
        private static Boolean IsSerialized(String name, SerializationInfo info)
        {
            // This is a linear scan with a case-sensitive ordinal name match.
            foreach (var entry in info)
                if (entry.Name.Equals(name))
                    return true;
            return false;
        }

        #endregion

        #region Descriptor Value Properties

        public ParameterName Name
        {
            get { return _name; }
        }

        public CommunicationProperties CommunicationProperties
        {
            get { return _communicationProperties; }
        }

        public AccessType Access
        {
            get { return _access; }
            set
            {
                _access = value;
            }
        }

        public IDataTypeDescriptor DataTypeDescriptor
        {
            get { return _dataTypeDescriptor; }
        }

        public int ReadSecurityLevel
        {
            get { return _readSecurityLevel; }
        }

        public int WriteSecurityLevel
        {
            get { return _writeSecurityLevel; }
        }

        public TextValue InitialValue
        {
            get { return _initialValue; }
            set { _initialValue = value; }
        }

        public RangeLimitDescriptor Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        public RangeLimitDescriptor Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        public string Units
        {
            get { return _units; }
            set
            {
                _units = value;
            }
        }

        public string Description
        {
            get { return _description; }
        }

        public uint NonVolatileGroupId
        {
            get { return _nonVolatileGroupId; }
        }
        public uint? Address
        {
            get { return _address; }
        }

        public ExpressionDescriptor ExpressionDescriptor
        {
            get { return _expressionDescriptor; }
        }

        public ParameterName ComputedBaseParameterName
        {
            // Valid only when ExpressionDescriptor is non-null; check IsComputed first.
            get { return _expressionDescriptor.ParameterName; }
        }

        public ParameterName BitFieldBaseParameterName
        {
            // The cast throws unless IsBitField is true.
            get { return ((IBitFieldDataTypeDescriptor)_dataTypeDescriptor).BaseParameterName; }
        }

        public bool IsDerived
        {
            get { return IsComputed || IsBitField; }
        }

        public bool IsComputed
        {
            // An expression without a ParameterName does not make the parameter computed;
            // ValidateDependencies treats that case as an array expression.
            get { return _expressionDescriptor?.ParameterName != null; }
        }

        public bool IsBitField
        {
            get { return _dataTypeDescriptor is IBitFieldDataTypeDescriptor; }
        }

        public bool SupportsTextSearch
        {
            get { return _dataTypeDescriptor.SupportsTextSearch; }
        }

        #endregion

        #region ObjectModel

        public override string ToString()
        {
            return _name.DisplayName;
        }

        public override bool Equals(object other)
        {
            var otherParamDesc = other as ParameterDescriptor;

            if (otherParamDesc == null)
                return false;

            // Fourteen fields are compared with the static object.Equals, so two null fields count
            // as equal. IsHidden is not compared.
            return Equals(_name, otherParamDesc._name)
                && Equals(_communicationProperties, otherParamDesc._communicationProperties)
                && Equals(_access, otherParamDesc._access)
                && Equals(_dataTypeDescriptor, otherParamDesc._dataTypeDescriptor)
                && Equals(_readSecurityLevel, otherParamDesc._readSecurityLevel)
                && Equals(_writeSecurityLevel, otherParamDesc._writeSecurityLevel)
                && Equals(_initialValue, otherParamDesc._initialValue)
                && Equals(_minimum, otherParamDesc._minimum)
                && Equals(_maximum, otherParamDesc._maximum)
                && Equals(_units, otherParamDesc._units)
                && Equals(_description, otherParamDesc._description)
                && Equals(_nonVolatileGroupId, otherParamDesc._nonVolatileGroupId)
                && Equals(_address, otherParamDesc._address)
                && Equals(_expressionDescriptor, otherParamDesc._expressionDescriptor);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region Methods

        public bool CanParse(TextValue inputValue)
        {
            return _dataTypeDescriptor.CanParse(inputValue);
        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            return _dataTypeDescriptor.IsPartialInputValid(inputValue);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets only identity, access and data type; range limits, initial value and the rest are
        /// filled in by the public constructors. At least one of communicationProperties or address
        /// must be given.
        /// </summary>
        private ParameterDescriptor(String name, CommunicationProperties communicationProperties, uint? address, AccessType access, bool isHidden, IDataTypeDescriptor dataTypeDescriptor)
        {
            _name = new ParameterName(name);

            if (communicationProperties == null && !address.HasValue)
                throw new ArgumentNullException("Parmeter " + name + " error: The communicationProperties and the address for a parameter cannot both be null.");

            _communicationProperties = communicationProperties;

            _address = address;
            _access = access;
            _dataTypeDescriptor = dataTypeDescriptor;
            IsHidden = isHidden;
        }

        public ParameterDescriptor(String name, CommunicationProperties communicationProperties, uint? address, AccessType access, bool isHidden, IDataTypeDescriptor dataTypeDescriptor, RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, TextValue initialValue)
            : this(name, communicationProperties, address, access, isHidden, dataTypeDescriptor)
        {
            _initialValue = initialValue;
            // This must run after _dataTypeDescriptor and _access are set, because GetRangeLimit
            // parses with the data type and checks IsReadOnly.
            _minimum = GetRangeLimit(minimum, _dataTypeDescriptor.DefaultMinimumRangeLimit(), "minimum");
            _maximum = GetRangeLimit(maximum, _dataTypeDescriptor.DefaultMaximumRangeLimit(), "maximum");
        }

        /// <summary>
        /// A null limit becomes the data type's default. A constant that the data type cannot parse
        /// throws for writable parameters, and on read-only ones it is replaced by the default. A
        /// limit that is not constant is returned unchecked.
        /// </summary>
        private RangeLimitDescriptor GetRangeLimit(RangeLimitDescriptor limit, RangeLimitDescriptor defaultLimit, string limitName)
        {
            if (limit == null)
                return defaultLimit;

            if (limit.IsConstant
                && !_dataTypeDescriptor.CanParse(limit.ConstantValue))
            {
                if (!IsReadOnly)
                    throw new ArgumentException(string.Format("The {0} range limit is invalid", limitName));
                return defaultLimit;
            }

            return limit;
        }

        public ParameterDescriptor(String name, CommunicationProperties communicationProperties, uint? address, AccessType access, bool isHidden, IDataTypeDescriptor dataTypeDescriptor,
            int readSecurityLevel, int writeSecurityLevel, TextValue initialValue,
            RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, ExpressionDescriptor expression,
            String units, String description, uint nonVolatileGroupId)
            : this(name, communicationProperties, address, access, isHidden, dataTypeDescriptor, minimum, maximum, initialValue)
        {
            if (expression != null)
            {
                // The numeric check uses the declared type, before FixComputedParamDataType swaps
                // it for a float; the range limits were already checked against that declared
                // type.
                if (!(_dataTypeDescriptor is INumericDescriptor))
                    throw new ArgumentException("Cannot create a parameter descriptor with an expression that is not of a numeric data type");

                _expressionDescriptor = expression;
                FixComputedParamDataType();
            }

            _readSecurityLevel = readSecurityLevel;
            _writeSecurityLevel = writeSecurityLevel;
            _units = units;
            _description = description;
            _nonVolatileGroupId = nonVolatileGroupId;
        }

        public ParameterDescriptor(String name, CommunicationProperties communicationProperties, uint? address, AccessType access, bool isHidden, IDataTypeDescriptor dataTypeDescriptor,
            int readSecurityLevel, int writeSecurityLevel, TextValue initialValue,
            RangeLimitDescriptor minimum, RangeLimitDescriptor maximum,
            String units, String description, uint nonVolatileGroupId)
            : this(name, communicationProperties, address, access, isHidden, dataTypeDescriptor, readSecurityLevel, writeSecurityLevel, initialValue, minimum, maximum, null, units, description, nonVolatileGroupId)
        {
        }

        /// <summary>
        /// Copies references, so the copy shares the name, data type, limits and expression
        /// objects. IsHidden is not copied, so the copy starts with it false.
        /// </summary>
        public ParameterDescriptor(ParameterDescriptor other)
        {
            _name = other.Name;
            _communicationProperties = other.CommunicationProperties;
            _address = other.Address;
            _access = other._access;
            _dataTypeDescriptor = other._dataTypeDescriptor;
            _readSecurityLevel = other._readSecurityLevel;
            _writeSecurityLevel = other._writeSecurityLevel;
            _initialValue = other._initialValue;
            _minimum = other._minimum;
            _maximum = other._maximum;
            _units = other._units;
            _description = other._description;
            _nonVolatileGroupId = other._nonVolatileGroupId;
            _expressionDescriptor = other._expressionDescriptor;
        }

        public ParameterDescriptor ToSettingDescriptor
        {
            get
            {
                // A read-write descriptor is returned as the same instance; any other access gives
                // a read-write copy.
                if (IsSetting)
                    return this;
                var result = new ParameterDescriptor(this);

                result.Access = AccessType.ReadWrite;
                // Only limits that are missing are filled from the data type defaults, so existing
                // limits are kept.
                if (result.Maximum == null)
                    result.Maximum = result.DataTypeDescriptor.DefaultMaximumRangeLimit();
                if (result.Minimum == null)
                    result.Minimum = result.DataTypeDescriptor.DefaultMinimumRangeLimit();

                return result;
            }
        }

        public bool IsReadOnly
        {
            get { return (_access == AccessType.ReadOnly); }
        }

        public bool IsHidden { get; private set; }

        public bool AllowSettingsCreationFromDefaultValues
        {
            // Requires read-write access and a non-null initial value.
            get { return IsSetting && (_initialValue != null); }
        }

        public bool IsSetting
        {
            get { return _access == AccessType.ReadWrite; }
        }

        public String MinimumString(String numberFormat, IFormatProvider provider)
        {
            // Non-numeric types have no formatted limit, so this returns an empty string.
            if (!(_dataTypeDescriptor is INumericDescriptor))
                return string.Empty;

            return ((INumericDescriptor)_dataTypeDescriptor).Format(_minimum.ConstantValue, numberFormat, provider);
        }

        public String MaximumString(String numberFormat, IFormatProvider provider)
        {
            if (!(_dataTypeDescriptor is INumericDescriptor))
                return string.Empty;

            return ((INumericDescriptor)_dataTypeDescriptor).Format(_maximum.ConstantValue, numberFormat, provider);
        }

        public virtual void Compare(ParameterDescriptor otherDescriptor, ISidDifferencesCallback sidDifferencesCallback)
        {
            // Builds a list of difference kinds. Name, address, units, description and initial
            // value are not compared.
            var differences = new List<ParameterDifferenceType>();
            if (!Equals(DataTypeDescriptor, otherDescriptor.DataTypeDescriptor))
                differences.Add(ParameterDifferenceType.DataType);

            if (Access != otherDescriptor.Access)
                differences.Add(ParameterDifferenceType.AccessType);

            if (IsHidden != otherDescriptor.IsHidden)
                differences.Add(ParameterDifferenceType.Hidden);

            if (ReadSecurityLevel != otherDescriptor.ReadSecurityLevel ||
                WriteSecurityLevel != otherDescriptor.WriteSecurityLevel)
                differences.Add(ParameterDifferenceType.Security);

            // If either side is an enumerated integer, range limits and expressions are not
            // compared.
            if (!(DataTypeDescriptor is EnumeratedIntegerDescriptor) &&
                !(otherDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor))
            {
                if (!Equals(Minimum, otherDescriptor.Minimum) ||
                    !Equals(Maximum, otherDescriptor.Maximum))
                    differences.Add(ParameterDifferenceType.RangeLimit);

                if (!Equals(ExpressionDescriptor, otherDescriptor.ExpressionDescriptor))
                    differences.Add(ParameterDifferenceType.Expression);
            }

            // The callback is called once, and only when at least one difference was found.
            if (differences.Count > 0)
                sidDifferencesCallback.ParameterChanged(this, otherDescriptor, differences);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Expects a dictionary of all descriptors keyed by ParameterName. It returns false and
        /// writes a trace line at the first broken reference; otherwise it rewrites this
        /// descriptor's constant range limits and returns true.
        /// </summary>
        internal bool ValidateDependencies(IDictionary parameterDescriptors)
        {
            // Because && binds tighter than ||, this fails when either non-null limit fails its
            // own dependency check.
            if (_minimum != null && !_minimum.ValidateDependencies(parameterDescriptors)
                || _maximum != null && !_maximum.ValidateDependencies(parameterDescriptors))
            {
                Trace.WriteLine("Parameter " + Name.DisplayName + " has an invalid minimum or maximum dependency.");
                return false;
            }

            if (ExpressionDescriptor == null)
                return true;

            if (ExpressionDescriptor.ParameterName != null)
            {
                // For a missing key, the non-generic dictionary indexer gives null, which is
                // handled next.
                var baseParameter = (ParameterDescriptor)parameterDescriptors[ExpressionDescriptor.ParameterName];
                if (baseParameter == null)
                {
                    Trace.WriteLine(Name.DisplayName + " references parameter " +
                        ExpressionDescriptor.ParameterName.DisplayName + " that is not in the SID file.");
                    return false;
                }
                // For example, a read-write computed parameter over a read-only base is rejected.
                if (baseParameter.IsReadOnly && !IsReadOnly)
                {
                    Trace.WriteLine("Computed Parameter " + Name.DisplayName + " is writeable but the base parameter isn't.");
                    return false;
                }
                DeriveRangeLimits(baseParameter);
            }
            else if (_dataTypeDescriptor is IArrayDescriptor)
            {
                DeriveArrayRangeLimits(((IArrayDescriptor)_dataTypeDescriptor).DeviceDataType);
            }
            return true;
        }

        /// <summary>
        /// Only constant limits are replaced; limits that name another parameter are kept. Each new
        /// limit is the base parameter's constant limit pushed through the expression.
        /// </summary>
        private void DeriveRangeLimits(ParameterDescriptor baseDesc)
        {
            if (ExpressionDescriptor == null) return;
            if (_minimum.IsConstant)
            {
                _minimum = DerivedRangeLimit(baseDesc.Minimum.ConstantValue, _dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue);
            }
            if (_maximum.IsConstant)
            {
                _maximum = DerivedRangeLimit(baseDesc.Maximum.ConstantValue, _dataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue);
            }
        }

        private RangeLimitDescriptor DerivedRangeLimit(TextValue baseRangeLimit, TextValue defaultRangeLimit)
        {
            // Starts from the data type's default, which is the result whenever evaluation fails
            // or falls outside the range.
            TextValue derivedRangeLimit = defaultRangeLimit;
            try
            {
                var dvFromExpr = ExpressionDescriptor.Evaluate(baseRangeLimit, string.Empty, CultureInfo.InvariantCulture);
                // The bounds are strict: a value equal to a default limit is rejected. For
                // example, a base maximum of 100 with an expression scaling by 0.1 gives 10, which
                // lies inside the single-float range, so the limit becomes inclusive 10.
                if (dvFromExpr.AsDouble() > _dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsDouble() &&
                    dvFromExpr.AsDouble() < _dataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsDouble())
                {
                    derivedRangeLimit = dvFromExpr;
                }
            }
            catch (Exception) { }   //an exception will be thrown if this is called before setting DataTypeDescriptor 
            // The derived limit is always inclusive.
            return new RangeLimitDescriptor(true, derivedRangeLimit);
        }

        /// <summary>
        /// Round-trips each constant array limit: it is inverse-evaluated into the element device
        /// type and then evaluated forward, so the limit lands on a value the element type can
        /// hold. Only ArgumentOutOfRangeException is caught; other exceptions propagate.
        /// </summary>
        private void DeriveArrayRangeLimits(IDataTypeDescriptor deviceDataType)
        {
            if (ExpressionDescriptor == null) return;

            if (_minimum != null && _minimum.IsConstant)
            {
                TextValue elementMinimum;
                try
                {
                    elementMinimum = ExpressionDescriptor.InverseEvaluate(_minimum.ConstantValue,
                        CultureInfo.InvariantCulture, deviceDataType);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // If the limit has no inverse within the element type, the element type's own
                    // default minimum is used and mapped forward.
                    elementMinimum = deviceDataType.DefaultMinimumRangeLimit().ConstantValue;
                }
                _minimum = new RangeLimitDescriptor(true,
                    ExpressionDescriptor.Evaluate(elementMinimum, null, CultureInfo.InvariantCulture));
            }
            if (_maximum != null && _maximum.IsConstant)
            {
                TextValue elementMaximum;
                try
                {
                    elementMaximum = ExpressionDescriptor.InverseEvaluate(_maximum.ConstantValue,
                        CultureInfo.InvariantCulture, deviceDataType);
                }
                catch (ArgumentOutOfRangeException)
                {
                    elementMaximum = deviceDataType.DefaultMaximumRangeLimit().ConstantValue;
                }
                _maximum = new RangeLimitDescriptor(true,
                    ExpressionDescriptor.Evaluate(elementMaximum, null, CultureInfo.InvariantCulture));
            }
        }

        private void FixComputedParamDataType()
        {
            // Non-array computed parameters always become single-precision floats, whatever type
            // was declared; array types are kept because their element type drives conversion.
            if (_expressionDescriptor != null && !(_dataTypeDescriptor is IArrayDescriptor))
            {
                _dataTypeDescriptor = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
            }
        }

        #endregion

        #region Fields

        private readonly ParameterName _name;
        private readonly CommunicationProperties _communicationProperties;
        private AccessType _access;
        private IDataTypeDescriptor _dataTypeDescriptor;
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        // Initial value is the value to be used when a reset parameters request is made (user initiated or a firmware download)
        private TextValue _initialValue;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
        private string _units;
        private string _description;
        private uint _nonVolatileGroupId;
        private readonly uint? _address;
        /// <summary>
        /// ExpressionDescriptor maps between parameter values of the base parameter and
        /// this parameter
        /// </summary>
        private ExpressionDescriptor _expressionDescriptor;

        /// <summary>
        /// Holds the string form of the initial value between the deserialization constructor and
        /// InitializeLegacyInitialValue.
        /// </summary>
        private string _deserializedInitialValue;

        #endregion

    }

    /// <summary>
    /// Stores a hierarchical name as one escaped string: parts are joined by '.', and a '.' inside
    /// a part is doubled. For example, the parts "a.b" and "c" are stored as "a..b.c".
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ParameterNameConverter))]
    public class ParameterName : ISerializable, IComparable
    {

        #region Publics

        public const string PropertyDescription = "The name of the parameter associated with this component. " +
                                                    "The name is hiearchical and the parts of the name are " +
                                                    "separated with a period ('.').  Periods within a name " +
                                                    "are represented with two periods ('..'). Parameter names " +
                                                    "are defined by the device application.";

        #endregion

        #region Constructors

        public ParameterName()
        {
        }

        public ParameterName(string escapedName)
        {
            // The string is taken as already escaped and is not escaped again; null leaves the
            // name empty.
            if (escapedName != null)
                _delimitedName = escapedName;
        }

        public ParameterName(ParameterName other)
        {
            _delimitedName = other._delimitedName;
        }

        public virtual ParameterName Clone()
        {
            return new ParameterName(this);
        }

        public ParameterName(ParameterName prefix, string suffix)
            : this(prefix)
        {
            // The suffix is escaped before it is appended as a new part.
            AddSubordinate(suffix);
        }

        public static string EscapeName(string name)
        {
            return name.Replace(Delimiter, EscapeSequence);
        }

        public static string ConcatinateWithDelimiter(string name1, string name2)
        {
            // Neither argument is escaped here, unlike the array overload, so each one must
            // already be in escaped form.
            return name1 + Delimiter + name2;
        }

        public static string ConcatinateWithDelimiter(string[] names)
        {
            // The array must have at least one element, because index 0 is read unconditionally.
            var result = EscapeName(names[0]);
            // Skip the first
            for (var i = 1; i < names.Length; i++)
            {
                result += Delimiter + EscapeName(names[i]);
            }
            return result;
        }

        /// <summary>
        /// Scans one character at a time: a ".." pair adds one literal '.', and a single '.' ends
        /// the current part. For example, "a..b.c" gives ["a.b", "c"].
        /// </summary>
        public static string[] UnconcatinateWithDelimiter(string escapedName)
        {
            var results = new List<string>();
            var currentSubstring = string.Empty;
            for (var i = 0; i < escapedName.Length; i++)
            {
                // A '.' in the last position has no following character, so it is kept as text
                // instead of ending a part.
                if (escapedName[i] == DelimiterChar && i < escapedName.Length - 1)
                {
                    if (escapedName[i + 1] == DelimiterChar)
                    {
                        // Make sure we don't double count
                        ++i;
                        currentSubstring += escapedName[i];
                    }
                    else
                    {
                        results.Add(currentSubstring);
                        currentSubstring = string.Empty;
                    }
                }
                else
                    currentSubstring += escapedName[i];
            }
            // A split always leaves at least one character after it, so this check only matters
            // for empty input, which gives an empty array.
            if (currentSubstring.Length > 0)
                results.Add(currentSubstring);
            return results.ToArray();
        }

        /// <summary>
        /// An instance whose name is the empty string.
        /// </summary>
        public static ParameterName NullParameterName = new ParameterName();
        #endregion

        #region Serialization

        public ParameterName(SerializationInfo info, StreamingContext context)
        {
            _delimitedName = info.GetString("_delimitedName");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_delimitedName", _delimitedName);
        }
        #endregion

        #region Private Descriptor Fields

        private string _delimitedName = string.Empty;
        private const string Delimiter = ".";
        private const char DelimiterChar = '.';
        private const string EscapeSequence = "..";

        #endregion

        #region Properties

        public virtual string EscapedName
        {
            get { return _delimitedName; }
        }

        [Browsable(false)]
        public string[] AsArray
        {
            get { return UnconcatinateWithDelimiter(EscapedName); }
        }

        [Browsable(false)]
        public string DisplayName
        {
            // Collapsing ".." loses the part boundaries: "a..b.c" and the parts a, b, c both
            // display as "a.b.c".
            get { return EscapedName.Replace(EscapeSequence, Delimiter); }
        }

        [Browsable(false)]
        public string LastSubName
        {
            get
            {
                var parts = AsArray;
                // An empty name gives an empty array, and indexing it then throws.
                return parts[parts.Length - 1];
            }
        }

        #endregion

        #region Methods

        public void AddSubordinate(string name)
        {
            // Null or empty parts are ignored, so no empty part is added.
            if (string.IsNullOrEmpty(name))
                return;
            var escapedName = name.Replace(Delimiter, EscapeSequence);
            // The first part gets no leading delimiter.
            if (string.IsNullOrEmpty(_delimitedName))
            {
                _delimitedName = escapedName;
                return;
            }
            _delimitedName += Delimiter + escapedName;
        }

        public override bool Equals(object other)
        {
            var otherParamName = other as ParameterName;
            if (otherParamName == null) return false;
            // Compares the escaped form with a case-sensitive ordinal match, and GetHashCode uses
            // the same string, so the two stay consistent.
            return EscapedName.Equals(otherParamName.EscapedName);
        }

        public override int GetHashCode()
        {
            return EscapedName.GetHashCode();
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public int CompareTo(object other)
        {
            var otherParamName = other as ParameterName;
            // A null or non-ParameterName argument sorts after this one.
            if (otherParamName == null)
                return -1;
            // String.CompareTo uses the current culture, so ordering can differ from the ordinal
            // test used by Equals.
            return EscapedName.CompareTo(otherParamName.EscapedName);
        }
        #endregion

    }

    /// <summary>
    /// Lets property grids expand a RangeLimitDescriptor, show it as a single string, and rebuild
    /// it after sub-property edits.
    /// </summary>
    public class RangeLimitDescriptorConverter : ExpandableObjectConverter
    {

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(RangeLimitDescriptor))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // The exact type test sends subclasses of RangeLimitDescriptor to the base conversion.
            if (destinationType == typeof(string) && value != null && value.GetType() == typeof(RangeLimitDescriptor))
            {
                var rangeLimit = value as RangeLimitDescriptor;
                // A limit without a constant is shown as the escaped name of the parameter it
                // refers to.
                if (rangeLimit.ConstantValue == null)
                    return rangeLimit.ParameterName.EscapedName;
                else
                    return rangeLimit.ConstantValue.AsString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return base.ConvertFrom(context, culture, value);
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            // Requires an "Inclusive" entry: unboxing a missing or null value throws.
            return new RangeLimitDescriptor((bool)propertyValues["Inclusive"],
                                            (TextValue)propertyValues["ConstantValue"],
                                            (ParameterName)propertyValues["ParameterName"]);
        }

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            // Returning true makes the grid rebuild the object through CreateInstance whenever a
            // sub-property changes.
            return true;
        }
    }

}
