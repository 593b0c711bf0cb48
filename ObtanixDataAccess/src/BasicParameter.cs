// Basic and array parameters of a device, over a protocol cache.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Common part of basic and array parameters. Subscribing to ValueUpdated calls the subscriber at
    /// once when a value is already known; SubscribeValueUpdatedNoImmediateCallback does not.
    /// </summary>
    [Serializable]
    public abstract class ValueParameter : IBasicOrArrayParameter
    {
        private readonly ParameterDescriptor _descriptor;
        [NonSerialized]
        private IParameterDocument _paramDocument;
        [NonSerialized]
        private Action<IUpdateValue> _valueUpdated;

        protected ValueParameter(IUpdateValue cache, ParameterDescriptor descriptor, IParameterDocument paramDocument)
        {
            _descriptor = descriptor;
            _paramDocument = paramDocument;
            cache.SubscribeValueUpdatedNoImmediateCallback(CacheValueUpdated);
        }

        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                _valueUpdated += value;
                if (IsValued) value(this);
            }
            remove { _valueUpdated -= value; }
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            _valueUpdated += valueUpdated;
        }

        public ParameterName Name { get { return _descriptor.Name; } }
        public ParameterDescriptor Descriptor { get { return _descriptor; } }
        public IParameterDocument ParameterDocument { get { return _paramDocument; } }
        public bool IsHidden { get { return _descriptor.IsHidden; } }
        public bool IsDerived { get { return _descriptor.IsDerived; } }
        public string Units { get { return _descriptor.Units; } }
        public bool IsWriteable { get { return !_descriptor.IsReadOnly && !IsWriteRestricted; } }

        public abstract TextValue TextValue { get; }
        public abstract bool IsValued { get; }
        public abstract bool IsReadRestricted { get; }
        public abstract bool IsWriteRestricted { get; }
        public abstract bool IsWriting { get; }
        public abstract DateTime ValueUpdatedTime { get; set; }
        public abstract void UpdateValue(int priority);
        public abstract void AbortWriteRequest();
        protected abstract IUpdateValue CacheValue { get; }

        public void UpdateValue()
        {
            UpdateValue(UpdateGroup.DefaultPriority);
        }

        /// <summary>
        /// The value in the number format given (numeric types), else as the device sent it.
        /// </summary>
        public string ValueAsString(string numberFormat = null, CultureInfo cultureInfo = null)
        {
            if (!IsValued) return string.Empty;
            var numeric = _descriptor.DataTypeDescriptor as INumericDescriptor;
            if (numeric != null && numberFormat != null)
                return numeric.Format(TextValue, numberFormat, cultureInfo ?? CultureInfo.CurrentCulture);
            return TextValue.ToString();
        }

        public bool IsValidPartialValue(TextValue value)
        {
            return value != null && _descriptor.IsPartialInputValid(value);
        }

        /// <summary>
        /// What a write must respect, for the status bar: read only, or the value's constant range.
        /// </summary>
        public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
        {
            return ParameterText.WriteConstraint(_descriptor, numberFormat, cultureInfo);
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(this, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(this, user);
        }

        public virtual bool IsComparableTo(IParameter other)
        {
            var otherValue = other as ValueParameter;
            return otherValue != null && otherValue.GetType() == GetType()
                && Equals(otherValue._descriptor.DataTypeDescriptor, _descriptor.DataTypeDescriptor);
        }

        public bool HasSameValueAs(IParameter other)
        {
            var otherValue = other as IBasicOrArrayParameter;
            return otherValue != null && ParameterText.Same(TextValue, otherValue.TextValue);
        }

        public string[] GetMatchingValues(string searchExpression, RegexOptions options)
        {
            return ParameterText.Matching(IsValued ? TextValue : null, searchExpression, options);
        }

        public abstract void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo);

        /// <summary>
        /// Writes go through the document's scheduler, one at a time in the order asked.
        /// </summary>
        protected void ScheduleWrite(Action<WriteFinishedDelegate> write, WriteFinishedDelegate writeFinished)
        {
            ParameterWriteScheduler.ScheduleOn(_paramDocument == null ? null : _paramDocument.ParameterWriteScheduler, write, writeFinished);
        }

        /// <summary>
        /// A document being read parks itself in the serialization context under "IParameterDocument".
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            var documentContext = context.Context as Serialization.DocumentSerializationContext;
            if (documentContext != null)
                _paramDocument = documentContext.RetrieveTemporary(null, "IParameterDocument") as IParameterDocument;
            CacheValue.SubscribeValueUpdatedNoImmediateCallback(CacheValueUpdated);
        }

        private void CacheValueUpdated(IUpdateValue cache)
        {
            if (_valueUpdated != null) _valueUpdated(this);
        }

        public override string ToString()
        {
            return Name.ToString();
        }
    }

    [Serializable]
    public class BasicParameter : ValueParameter, INumericParameter, ISessionBound
    {
        private readonly IBasicParameterValueCache _cache;

        public BasicParameter(IBasicParameterValueCache cache, ParameterDescriptor descriptor, IParameterDocument paramDocument)
            : base(cache, descriptor, paramDocument)
        {
            _cache = cache;
        }

        ISession ISessionBound.Session { get { return _cache.Session; } }
        protected override IUpdateValue CacheValue { get { return _cache; } }
        public IBasicParameterValueCache Cache { get { return _cache; } }
        public override TextValue TextValue { get { return _cache.TextValue; } }
        public override bool IsValued { get { return _cache.IsValued; } }
        public override bool IsReadRestricted { get { return _cache.IsReadRestricted; } }
        public override bool IsWriteRestricted { get { return _cache.IsWriteRestricted; } }
        public override bool IsWriting { get { return _cache.IsWriting; } }
        public override DateTime ValueUpdatedTime { get { return _cache.ValueUpdatedTime; } set { _cache.ValueUpdatedTime = value; } }

        public override void UpdateValue(int priority)
        {
            _cache.UpdateValue(priority);
        }

        public override void AbortWriteRequest()
        {
            _cache.AbortWriteRequest();
        }

        /// <summary>
        /// The value parses and, for a number, lies within the descriptor's minimum and maximum; a limit
        /// naming another parameter is taken from that parameter's value when it is known.
        /// </summary>
        public bool IsValidValue(TextValue value)
        {
            return value != null && Descriptor.CanParse(value) && Within(Descriptor.Minimum, value, 1) && Within(Descriptor.Maximum, value, -1);
        }

        private bool Within(RangeLimitDescriptor limit, TextValue value, int side)
        {
            var numeric = Descriptor.DataTypeDescriptor as INumericDescriptor;
            IBasicParameter limitParameter = limit == null || limit.IsConstant || ParameterDocument == null ? null : ParameterDocument.Parameter(limit.ParameterName);
            TextValue bound = numeric == null || limit == null ? null : limit.IsConstant ? limit.ConstantValue : limitParameter != null && limitParameter.IsValued ? limitParameter.TextValue : null;
            return IsWithin(numeric, limit, bound, value, side);
        }

        /// <summary>
        /// True when there is no bound or the value lies on the bound's inner side (side 1 for a minimum, -1 for a
        /// maximum); on the bound itself only when the limit is inclusive.
        /// </summary>
        public static bool IsWithin(INumericDescriptor numeric, RangeLimitDescriptor limit, TextValue bound, TextValue value, int side)
        {
            if (bound == null) return true;
            int comparison = side * numeric.Compare(value, bound);
            return comparison > 0 || (comparison == 0 && limit.Inclusive);
        }

        /// <summary>
        /// IsWithin both limits as known without a document: a constant bound is checked, any other is not.
        /// </summary>
        public static bool IsWithinConstant(INumericDescriptor numeric, RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, TextValue value)
        {
            return IsWithin(numeric, minimum, minimum != null && minimum.IsConstant ? minimum.ConstantValue : null, value, 1)
                && IsWithin(numeric, maximum, maximum != null && maximum.IsConstant ? maximum.ConstantValue : null, value, -1);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, UpdateGroup.DefaultPriority, writeLock);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            ScheduleWrite(finished => _cache.WriteValue(value, finished, priority, writeLock), writeFinished);
        }

        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            ScheduleWrite(finished => _cache.WriteValue2(value, finished, UpdateGroup.DefaultPriority, writeLock), writeFinished);
        }

        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            ScheduleWrite(finished => _cache.WriteValue2(value, finished, priority, writeLock), writeFinished);
        }

        /// <summary>
        /// Non-numeric types give the value as the device sent it.
        /// </summary>
        public string Format(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            var numeric = Descriptor.DataTypeDescriptor as INumericDescriptor;
            return numeric == null ? value.AsString() : numeric.Format(value, numberFormat, cultureInfo);
        }

        public string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            var numeric = Descriptor.DataTypeDescriptor as INumericDescriptor;
            return numeric == null || !IsValued ? ValueAsString() : numeric.Increment(TextValue, numberFormat, cultureInfo, incrementPercentage);
        }

        public string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            var numeric = Descriptor.DataTypeDescriptor as INumericDescriptor;
            return numeric == null || !IsValued ? ValueAsString() : numeric.Decrement(TextValue, numberFormat, cultureInfo, decrementPercentage);
        }

        public override void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
        }
    }

    [Serializable]
    public class ArrayParameter : ValueParameter, IArrayParameter, ISessionBound
    {
        private readonly IArrayParameterValueCache _cache;

        public ArrayParameter(IArrayParameterValueCache cache, ParameterDescriptor descriptor, IParameterDocument paramDocument)
            : base(cache, descriptor, paramDocument)
        {
            _cache = cache;
        }

        ISession ISessionBound.Session { get { return _cache.Session; } }
        protected override IUpdateValue CacheValue { get { return _cache; } }
        public IArrayParameterValueCache Cache { get { return _cache; } }
        public uint Size { get { return (uint)((IArrayDescriptor)Descriptor.DataTypeDescriptor).Size; } }
        public bool IsMultiParameterArray { get { return _cache.IsMultiParameterArray; } }
        public override TextValue TextValue { get { return _cache.TextValue; } }
        public override bool IsValued { get { return _cache.IsValued; } }
        public override bool IsReadRestricted { get { return _cache.IsReadRestricted; } }
        public override bool IsWriteRestricted { get { return _cache.IsWriteRestricted; } }
        public override bool IsWriting { get { return _cache.IsWriting; } }
        public override DateTime ValueUpdatedTime { get { return _cache.ValueUpdatedTime; } set { _cache.ValueUpdatedTime = value; } }

        public bool IsMonotonicRestricted
        {
            get
            {
                var array = Descriptor.DataTypeDescriptor as BaseArrayDescriptor;
                return array != null && array.IsMonotonicRestricted;
            }
        }

        public TextValue GetElementValue(uint index)
        {
            return _cache.GetElementValue(index);
        }

        public string GetValue(uint index, string numberFormat, CultureInfo cultureInfo)
        {
            string[] values = FormattedValues(numberFormat, cultureInfo);
            return index < values.Length ? values[index] : string.Empty;
        }

        /// <summary>
        /// The positions whose values differ from the other array's (positions past the shorter one included).
        /// </summary>
        public int[] GetDifferenceIndexes(IArrayParameter other)
        {
            TextValue[] mine = IsValued ? TextValue.Elements : new TextValue[0];
            TextValue[] theirs = other != null && other.IsValued ? other.TextValue.Elements : new TextValue[0];
            return Enumerable.Range(0, Math.Max(mine.Length, theirs.Length))
                .Where(i => i >= mine.Length || i >= theirs.Length || !ParameterText.Same(mine[i], theirs[i]))
                .ToArray();
        }

        /// <summary>
        /// Each element in the number format given; empty when no value is known.
        /// </summary>
        public string[] FormattedValues(string numberFormat, CultureInfo cultureInfo)
        {
            if (!IsValued) return new string[0];
            var numeric = ((IArrayDescriptor)Descriptor.DataTypeDescriptor).DataTypeDescriptor as INumericDescriptor;
            return TextValue.Elements
                .Select(e => numeric != null && numberFormat != null ? numeric.Format(e, numberFormat, cultureInfo ?? CultureInfo.CurrentCulture) : e.ToString())
                .ToArray();
        }

        public override bool IsComparableTo(IParameter other)
        {
            return base.IsComparableTo(other) && ((ArrayParameter)other).Size == Size;
        }

        public override void UpdateValue(int priority)
        {
            _cache.UpdateValue(priority);
        }

        public override void AbortWriteRequest()
        {
            _cache.AbortWriteRequest();
        }

        public void WriteValues(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            ScheduleWrite(finished => _cache.WriteValues(beginIndex, values, finished, UpdateGroup.DefaultPriority, writeLock), writeFinished);
        }

        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        public void WriteValues2(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            ScheduleWrite(finished => _cache.WriteValues2(beginIndex, values, finished, UpdateGroup.DefaultPriority, writeLock), writeFinished);
        }

        public override void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderArrayParameter(Name, FormattedValues(numberFormat, cultureInfo), Units);
        }
    }

    internal static class ParameterText
    {
        public static string WriteConstraint(ParameterDescriptor descriptor, string numberFormat, CultureInfo cultureInfo)
        {
            if (descriptor.IsReadOnly) return "Read only";
            if (descriptor.Minimum == null || descriptor.Maximum == null || !descriptor.Minimum.IsConstant || !descriptor.Maximum.IsConstant)
                return string.Empty;
            string minimum = descriptor.MinimumString(numberFormat, cultureInfo);
            string maximum = descriptor.MaximumString(numberFormat, cultureInfo);
            return minimum.Length == 0 && maximum.Length == 0 ? string.Empty : minimum + " to " + maximum;
        }

        public static bool Same(TextValue first, TextValue second)
        {
            if (first == null || second == null) return first == null && second == null;
            return first.ToString() == second.ToString();
        }

        public static string[] Matching(TextValue value, string searchExpression, RegexOptions options)
        {
            if (value == null) return new string[0];
            var regex = new Regex(searchExpression, options);
            return value.Elements.Select(e => e.ToString()).Where(s => regex.IsMatch(s)).ToArray();
        }
    }
}
