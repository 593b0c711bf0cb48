// Structure, logic manager and event status parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// One record of a composite value, e.g. one event of an event status list.
    /// </summary>
    public interface IStructure
    {
        TextValue[] Value { get; }
    }

    /// <summary>
    /// Base of the protocol caches of structure parameters; T is the protocol's operation type.
    /// One read and one write may run at a time; a read of a lower priority number replaces a running read.
    /// </summary>
    public abstract class StructureParameterValueCache<T> : IStructureParameterValueCache, ISessionBound where T : class
    {
        private readonly StructureParameterDescriptor _descriptor;
        private ISession _session;
        private TextValue _value;
        private T _readOperation;
        private T _writeOperation;
        private WriteFinishedDelegate _writeFinished;
        private int _currentPriority = int.MaxValue;
        private bool _hasChanges;

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        protected StructureParameterValueCache(ISession session, StructureParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            Session = session;
        }

        protected abstract T BeginWrite(TextValue value, int priority);
        protected abstract T BeginRead(int priority);
        protected abstract bool IsAborted(T operation);
        protected abstract void AbortOperation(T operation);

        protected StructureParameterDescriptor Descriptor { get { return _descriptor; } }
        protected StructureDescriptor DataType { get { return _descriptor.DataType; } }
        protected CommunicationProperties Communication { get { return _descriptor.Communication; } }

        public ISession Session
        {
            get { return _session; }
            set
            {
                if (_session != null)
                {
                    _session.Reconnecting -= SessionReconnecting;
                    AbortReadRequest();
                    AbortWriteRequest();
                }
                _value = null;
                _session = value;
                if (_session != null) _session.Reconnecting += SessionReconnecting;
            }
        }

        public TextValue TextValue { get { return _value; } }
        public bool IsValued { get { return _value != null; } }
        public bool IsWriting { get { return _writeOperation != null; } }
        public DateTime ValueUpdatedTime { get; set; }
        public bool IsReadRestricted { get { return _session != null && !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); } }
        public bool IsWriteRestricted { get { return _session != null && !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); } }

        public bool HasChanges
        {
            get { return _hasChanges; }
            private set
            {
                _hasChanges = value;
                if (Changed != null) Changed();
            }
        }

        public void ClearChanges()
        {
            HasChanges = false;
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public void UpdateValue()
        {
            UpdateValue(UpdateGroup.DefaultPriority);
        }

        public void UpdateValue(int priority)
        {
            bool isUpdating = _readOperation != null;
            if ((isUpdating && priority >= _currentPriority) || _session == null || !_session.IsConnected)
                return;
            if (isUpdating) AbortReadRequest();
            _currentPriority = priority;
            _readOperation = BeginRead(priority);
        }

        public void BeUnvalued()
        {
            _value = null;
            AbortReadRequest();
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            if (IsWriting)
                throw new InvalidOperationException("Parameter: " + _descriptor.Name + " already has a write request pending.");
            _writeFinished = writeFinished;
            _writeOperation = BeginWrite(value, priority);
        }

        public void AbortReadRequest()
        {
            T operation = _readOperation;
            _readOperation = null;
            if (operation != null && _session != null && _session.IsConnected) AbortOperation(operation);
        }

        public void AbortWriteRequest()
        {
            T operation = _writeOperation;
            _writeOperation = null;
            _writeFinished = null;
            if (operation != null && _session != null && _session.IsConnected) AbortOperation(operation);
        }

        protected void FinishRead(T operation, bool didSucceed, TextValue value)
        {
            if (operation != _readOperation || IsAborted(operation)) return;
            _readOperation = null;
            _value = didSucceed ? value : null;
            if (didSucceed) ValueUpdatedTime = DateTime.Now;
            SignalValueUpdated();
        }

        protected void FinishWrite(T operation, bool didSucceed, TextValue writtenValue)
        {
            if (operation != _writeOperation) return;
            WriteFinishedDelegate writeFinished = _writeFinished;
            _writeOperation = null;
            _writeFinished = null;
            if (didSucceed && writtenValue != null)
            {
                _value = writtenValue;
                ValueUpdatedTime = DateTime.Now;
                HasChanges = true;
                SignalValueUpdated();
            }
            if (writeFinished != null) writeFinished(didSucceed);
        }

        protected TextValue ValueFromStream(DataStream dataStream)
        {
            if (dataStream.Position >= dataStream.Length) dataStream.Position = 0;
            return DataType.ReadValueFromStream(dataStream);
        }

        private void SignalValueUpdated()
        {
            if (ValueUpdated != null) ValueUpdated(this);
        }

        private void SessionReconnecting(ISession session)
        {
            BeUnvalued();
        }
    }

    /// <summary>
    /// A parameter whose value is a structure of fields, written as a whole.
    /// </summary>
    [Serializable]
    public class StructureParameter : IParameter, IUpdateValue, ISessionBound
    {
        private readonly IStructureParameterValueCache _cache;
        private readonly StructureParameterDescriptor _descriptor;
        [NonSerialized]
        private ParameterWriteScheduler _writeScheduler;

        public StructureParameter(IStructureParameterValueCache cache, StructureParameterDescriptor descriptor, ParameterWriteScheduler writeScheduler)
        {
            _cache = cache;
            _descriptor = descriptor;
            _writeScheduler = writeScheduler;
        }

        public event Action<IUpdateValue> ValueUpdated
        {
            add { _cache.ValueUpdated += value; }
            remove { _cache.ValueUpdated -= value; }
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            _cache.SubscribeValueUpdatedNoImmediateCallback(valueUpdated);
        }

        public IStructureParameterValueCache Cache { get { return _cache; } }
        public StructureParameterDescriptor Descriptor { get { return _descriptor; } }
        public ParameterName Name { get { return _descriptor.Name; } }
        public TextValue TextValue { get { return _cache.TextValue; } }
        public bool IsValued { get { return _cache.IsValued; } }
        public bool IsHidden { get { return _descriptor.IsHidden; } }
        public bool IsWriting { get { return _cache.IsWriting; } }
        public bool IsReadRestricted { get { return _cache.IsReadRestricted; } }
        public bool IsWriteRestricted { get { return _cache.IsWriteRestricted; } }
        public DateTime ValueUpdatedTime { get { return _cache.ValueUpdatedTime; } set { _cache.ValueUpdatedTime = value; } }
        ISession ISessionBound.Session { get { return _cache.Session; } }

        public void UpdateValue()
        {
            _cache.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            _cache.UpdateValue(priority);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished)
        {
            ParameterWriteScheduler.ScheduleOn(_writeScheduler, finished => _cache.WriteValue(value, finished, UpdateGroup.DefaultPriority), writeFinished);
        }

        /// <summary>
        /// Writes this value to the same-named structure parameter of another document.
        /// </summary>
        public void WriteValue(IParameterDocument targetDocument, WriteFinishedDelegate writeFinished)
        {
            StructureParameter target = targetDocument.GetStructureParameter(Name);
            if (target == null)
                throw new InvalidOperationException("No structure parameter " + Name + " in the target document.");
            target.WriteValue(TextValue, writeFinished);
        }

        public bool IsComparableTo(IParameter other)
        {
            var structure = other as StructureParameter;
            return structure != null && Equals(structure._descriptor.DataType, _descriptor.DataType);
        }

        public bool HasSameValueAs(IParameter other)
        {
            var structure = other as StructureParameter;
            return structure != null && ParameterText.Same(TextValue, structure.TextValue);
        }

        public string[] GetMatchingValues(string searchExpression, RegexOptions options)
        {
            return ParameterText.Matching(TextValue, searchExpression, options);
        }

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameter(Name, TextValue == null ? string.Empty : TextValue.ToString());
        }

        public void AbortWriteRequest()
        {
            _cache.AbortWriteRequest();
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }
    }

    public interface ILogicManagerParameter : IParameter, IUpdateValue
    {
        LogicManagerDescriptor Descriptor { get; }
        LogicManagerValue Value { get; set; }
        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished);
    }

    [Serializable]
    public class LogicManagerParameter : ILogicManagerParameter, ISessionBound
    {
        private readonly ILogicManagerParameterValueCache _cache;
        private readonly LogicManagerDescriptor _descriptor;
        [NonSerialized]
        private ParameterWriteScheduler _writeScheduler;

        public LogicManagerParameter(ILogicManagerParameterValueCache cache, LogicManagerDescriptor descriptor, ParameterWriteScheduler writeScheduler)
        {
            _cache = cache;
            _descriptor = descriptor;
            _writeScheduler = writeScheduler;
        }

        public event Action<IUpdateValue> ValueUpdated
        {
            add { _cache.ValueUpdated += value; }
            remove { _cache.ValueUpdated -= value; }
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            _cache.SubscribeValueUpdatedNoImmediateCallback(valueUpdated);
        }

        public ILogicManagerParameterValueCache Cache { get { return _cache; } }
        public LogicManagerDescriptor Descriptor { get { return _descriptor; } }
        public ParameterName Name { get { return _descriptor.Name; } }
        /// <summary>
        /// Setting the value writes it, reporting nothing.
        /// </summary>
        public LogicManagerValue Value
        {
            get { return _cache.Value; }
            set { WriteValue(value, null); }
        }
        public bool IsValued { get { return _cache.Value != null; } }
        public bool IsHidden { get { return _descriptor.IsHidden; } }
        public bool IsWriting { get { return _cache.IsWriting; } }
        public bool IsReadRestricted { get { return _cache.IsReadRestricted; } }
        public bool IsWriteRestricted { get { return _cache.IsWriteRestricted; } }
        public DateTime ValueUpdatedTime { get; set; }
        ISession ISessionBound.Session { get { return _cache.Session; } }

        public void UpdateValue()
        {
            _cache.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            _cache.UpdateValue(priority);
        }

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished)
        {
            ParameterWriteScheduler.ScheduleOn(_writeScheduler, finished => _cache.WriteValue(value, finished, UpdateGroup.DefaultPriority), writeFinished);
        }

        public bool IsComparableTo(IParameter other)
        {
            var logicManager = other as ILogicManagerParameter;
            return logicManager != null && Equals(logicManager.Descriptor, _descriptor);
        }

        public bool HasSameValueAs(IParameter other)
        {
            var logicManager = other as ILogicManagerParameter;
            return logicManager != null && Equals(logicManager.Value, Value);
        }

        public string[] GetMatchingValues(string searchExpression, RegexOptions options)
        {
            return Value == null ? new string[0] : ParameterText.Matching(Value.TextValue, searchExpression, options);
        }

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            if (Value == null) return;
            formatter.RenderLogicManagerParameter(Name, Value.ToString(_descriptor.InputEnumerations),
                _descriptor.DelayOnText, Value.DelayOnAsString(numberFormat, cultureInfo),
                _descriptor.DelayOffText, Value.DelayOffAsString(numberFormat, cultureInfo), _descriptor.DelayUnits);
        }

        public void AbortWriteRequest()
        {
            _cache.AbortWriteRequest();
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }
    }

    /// <summary>
    /// The value of a logic manager: delays, operators and input selections, in the element order of
    /// LogicManagerDescriptor's stream format (delay on, delay off, unary 1, binary 1, unary 2, binary 2,
    /// unary 3, input 1, input 2, input 3).
    /// </summary>
    [Serializable]
    public class LogicManagerValue
    {
        public enum UnaryOperator
        {
            None = 0,
            Not = 1
        }

        public enum BinaryOperator
        {
            And = 0,
            Or = 1,
            ExclusiveOr = 2
        }

        private const int ElementCount = 10;
        private readonly LogicManagerDescriptor _descriptor;
        private readonly TextValue _value;

        public LogicManagerValue(TextValue value, LogicManagerDescriptor descriptor)
        {
            _value = value;
            _descriptor = descriptor;
        }

        public LogicManagerValue(DataStream dataStream, LogicManagerDescriptor descriptor)
            : this(descriptor.ReadValueFromStream(dataStream), descriptor)
        {
        }

        public TextValue TextValue { get { return _value; } }

        public string DelayOnAsString(string numberFormat, CultureInfo cultureInfo)
        {
            return FormatDelay(_value[0], numberFormat, cultureInfo);
        }

        public string DelayOffAsString(string numberFormat, CultureInfo cultureInfo)
        {
            return FormatDelay(_value[1], numberFormat, cultureInfo);
        }

        private static string FormatDelay(TextValue delay, string numberFormat, CultureInfo cultureInfo)
        {
            double value;
            if (numberFormat != null && double.TryParse(delay.AsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value.ToString(numberFormat, cultureInfo ?? CultureInfo.CurrentCulture);
            return delay.AsString();
        }

        /// <summary>
        /// The operators and the input selections, each input by its name in the enumeration given.
        /// </summary>
        public string ToString(EnumerationDescriptor[] inputEnumerations)
        {
            var parts = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                string input = _value[7 + i].AsString();
                if (inputEnumerations != null && i < inputEnumerations.Length && inputEnumerations[i] != null)
                    input = inputEnumerations[i].GetName(_value[7 + i]) ?? input;
                if (i > 0) parts.Add(((BinaryOperator)_value[2 * i + 1].AsInt()).ToString());
                UnaryOperator unary = (UnaryOperator)_value[2 + 2 * i].AsInt();
                parts.Add(unary == UnaryOperator.None ? input : unary + " " + input);
            }
            return string.Join(" ", parts.ToArray());
        }

        public static bool IsValid(LogicManagerValue value, LogicManagerDescriptor descriptor)
        {
            return value != null && value._value != null && value._value.ElementCount == ElementCount
                && descriptor != null && value._descriptor != null && value._descriptor.Name.Equals(descriptor.Name);
        }

        public void WriteToStream(DataStream dataStream)
        {
            _descriptor.WriteValueToStream(_value, dataStream);
        }

        /// <summary>
        /// The device data type of a logic manager value, for protocols that read it as one structure.
        /// </summary>
        public static IDataTypeDescriptor BuildStructureDescriptor()
        {
            return new LogicManagerDataType();
        }

        public override string ToString()
        {
            return _value == null ? string.Empty : string.Join(" ", _value.Elements.Select(e => e.AsString()).ToArray());
        }

        public override bool Equals(object obj)
        {
            var other = obj as LogicManagerValue;
            return other != null && ToString() == other.ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Base of the protocol event status (event list) parameters. A read fetches the list state and,
    /// when it changed or on the first read, the event records; StatusChanged then reports them.
    /// </summary>
    public interface IEventStatusParameter : IParameter
    {
        event Action<IStructure[]> StatusChanged;
        EventStatusDescriptor Descriptor { get; }
        IStructure[] Value { get; }
        bool IsReadAuthorized { get; }
        bool IsCommandAuthorized { get; }
        void Command(EventStatusDescriptor.CommandDescriptor command, int[] eventIds);
        TextValue ExtractAttributeValue(IStructure eventData, IEventAttributeDescriptor attribute);
    }

    /// <summary>
    /// One event record of an event status list.
    /// </summary>
    [Serializable]
    public class Structure : IStructure
    {
        private readonly TextValue[] _value;

        public Structure(TextValue[] value)
        {
            _value = value;
        }

        public TextValue[] Value { get { return _value; } }
    }

    public abstract class EventStatusParameter : IEventStatusParameter, IUpdateValue, ISessionBound
    {
        private readonly ISession _session;
        private readonly EventStatusDescriptor _descriptor;
        private readonly List<IStructure> _values = new List<IStructure>();
        private Action<IStructure[]> _statusChanged;
        private Action<IUpdateValue> _valueUpdated;

        protected EventStatusParameter(ISession session, EventStatusDescriptor descriptor)
        {
            _session = session;
            _descriptor = descriptor;
            IsInitialRead = true;
        }

        protected abstract void Command(EventStatusDescriptor.CommandDescriptor command, int eventId);
        protected abstract void BeginCommand(EventStatusDescriptor.CommandDescriptor command);
        protected abstract bool IsUpdating { get; }
        protected abstract void AbortReadRequest();
        protected abstract void BeginReadEventsState();

        public event Action<IStructure[]> StatusChanged
        {
            add { _statusChanged += value; }
            remove
            {
                _statusChanged -= value;
                if (_statusChanged == null && IsUpdating) AbortReadRequest();
            }
        }

        public event Action<IUpdateValue> ValueUpdated
        {
            add { _valueUpdated += value; }
            remove { _valueUpdated -= value; }
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            _valueUpdated += valueUpdated;
        }

        public ISession Session { get { return _session; } }
        public EventStatusDescriptor Descriptor { get { return _descriptor; } }
        public ParameterName Name { get { return _descriptor.Name; } }
        public IStructure[] Value { get { return _values.ToArray(); } }
        public bool IsValued { get { return !IsInitialRead; } }
        public bool IsHidden { get { return _descriptor.IsHidden; } }
        public bool IsReadAuthorized { get { return _session == null || _session.AuthorizedAt(_descriptor.ReadSecurityLevel); } }
        public bool IsCommandAuthorized { get { return _session == null || _session.AuthorizedAt(_descriptor.WriteSecurityLevel); } }
        public bool IsReadRestricted { get { return !IsReadAuthorized; } }
        public bool IsWriteRestricted { get { return !IsCommandAuthorized; } }
        public DateTime ValueUpdatedTime { get; set; }

        protected List<IStructure> Values { get { return _values; } }
        protected bool IsInitialRead { get; set; }
        protected bool HasStatusChangedListeners { get { return _statusChanged != null; } }

        public void UpdateValue()
        {
            UpdateValue(UpdateGroup.DefaultPriority);
        }

        /// <summary>
        /// Reads only while someone listens for the status, and one read at a time.
        /// </summary>
        public void UpdateValue(int priority)
        {
            if (IsUpdating || !HasStatusChangedListeners || _session == null || !_session.IsConnected) return;
            BeginReadEventsState();
        }

        public void Command(EventStatusDescriptor.CommandDescriptor command, int[] eventIds)
        {
            command.Execute(Command, BeginCommand, eventIds);
        }

        bool IParameter.IsWriting { get { return false; } }

        void IParameter.AbortWriteRequest()
        {
        }

        public bool IsComparableTo(IParameter other)
        {
            return false;
        }

        public bool HasSameValueAs(IParameter other)
        {
            return false;
        }

        public string[] GetMatchingValues(string searchExpression, RegexOptions options)
        {
            return _values.SelectMany(record => ParameterText.Matching(new TextValue(record.Value), searchExpression, options)).ToArray();
        }

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
        }

        /// <summary>
        /// Ends a read: listeners of StatusChanged get the records when they changed; update groups hear of the end either way.
        /// </summary>
        protected void SignalUpdated(bool changed)
        {
            ValueUpdatedTime = DateTime.Now;
            if (changed && _statusChanged != null) _statusChanged(Value);
            if (_valueUpdated != null) _valueUpdated(this);
        }

        /// <summary>
        /// Variable attributes are stored in the record; constant ones come from the descriptor by the
        /// event's identifier, the first variable attribute.
        /// </summary>
        public TextValue ExtractAttributeValue(IStructure eventData, IEventAttributeDescriptor attribute)
        {
            if (!attribute.IsConstant)
            {
                int index = _descriptor.IndexOfVariableAttribute(attribute);
                return index < 0 || index >= eventData.Value.Length ? null : eventData.Value[index];
            }
            return _descriptor.ConstantAttributeValue(eventData.Value[0].AsInt(), attribute);
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }
    }

    /// <summary>
    /// Reads and writes the raw logic manager record (14 bytes) without input enumeration mapping.
    /// </summary>
    internal sealed class LogicManagerDataType : IDataTypeDescriptor
    {
        public int ByteCount { get { return 14; } }
        public bool SupportsTextSearch { get { return false; } }
        public RangeLimitDescriptor DefaultMinimumRangeLimit() { return null; }
        public RangeLimitDescriptor DefaultMaximumRangeLimit() { return null; }
        public bool CanParse(TextValue inputValue) { return inputValue != null && inputValue.ElementCount == 10; }
        public bool IsPartialInputValid(TextValue inputValue) { return true; }
        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum) { return false; }
        public TextValue CreateValue(string value) { return TextValue.FromSpaceDelimited(value); }

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            dataStream.WriteUInt16(value[0].AsUShort());
            dataStream.WriteUInt16(value[1].AsUShort());
            dataStream.WriteUInt8((byte)((value[2].AsUInt() << 4) | value[3].AsUInt()));
            dataStream.WriteUInt8((byte)((value[4].AsUInt() << 4) | value[5].AsUInt()));
            dataStream.WriteUInt8((byte)(value[6].AsUInt() << 4));
            dataStream.WriteUInt8(0);
            dataStream.WriteUInt16(value[7].AsUShort());
            dataStream.WriteUInt16(value[8].AsUShort());
            dataStream.WriteUInt16(value[9].AsUShort());
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            var elements = new List<TextValue>();
            elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));
            elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));
            byte first = dataStream.ReadUInt8();
            elements.Add(new TextValue((first >> 4).ToString()));
            elements.Add(new TextValue((first & 15).ToString()));
            byte second = dataStream.ReadUInt8();
            elements.Add(new TextValue((second >> 4).ToString()));
            elements.Add(new TextValue((second & 15).ToString()));
            elements.Add(new TextValue((dataStream.ReadUInt8() >> 4).ToString()));
            dataStream.ReadUInt8();
            for (int i = 0; i < 3; i++) elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));
            return new TextValue(elements.ToArray());
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            throw new NotSupportedException("A logic manager value has no Servlink type id.");
        }
    }
}
