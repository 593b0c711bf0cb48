// Lookup tables (index arrays and an output array) and bit fields of a bit vector parameter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// The arrays of a lookup table: its index arrays followed by its output array.
    /// </summary>
    [Serializable]
    public class LookupTableValue
    {
        private readonly IArrayParameter[] _arrays;

        public LookupTableValue(IArrayParameter[] arrays)
        {
            _arrays = arrays;
        }

        public IArrayParameter[] Arrays { get { return _arrays; } }
        public IArrayParameter OutputArray { get { return _arrays[_arrays.Length - 1]; } }
        public IArrayParameter[] IndexArrays { get { return _arrays.Take(_arrays.Length - 1).ToArray(); } }

        /// <summary>
        /// True when the other table has as many arrays as this one and each array the same size.
        /// </summary>
        public bool SizeEquals(LookupTableValue other)
        {
            return other != null && other._arrays.Length == _arrays.Length
                && _arrays.Zip(other._arrays, (mine, theirs) => mine.Size == theirs.Size).All(same => same);
        }

        public IArrayParameter GetArray(ParameterName arrayName)
        {
            return _arrays.FirstOrDefault(a => a.Name.Equals(arrayName));
        }
    }

    /// <summary>
    /// A lookup table made of its index arrays and its output array; it is valued when all of them are.
    /// </summary>
    [Serializable]
    public class LookupTableParameter : IParameter, IUpdateValue
    {
        private readonly LookupTableDescriptor _descriptor;
        private LookupTableValue _value;
        [NonSerialized]
        private Action<IUpdateValue> _valueUpdated;

        public LookupTableParameter(LookupTableDescriptor descriptor, IArrayParameter outputArray, IArrayParameter[] indexArrays)
            : this(descriptor, new LookupTableValue(indexArrays.Concat(new[] { outputArray }).ToArray()))
        {
        }

        public LookupTableParameter(LookupTableDescriptor descriptor, LookupTableValue value)
        {
            _descriptor = descriptor;
            Value = value;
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

        /// <summary>
        /// The table's arrays; replacing them moves the listeners to the new arrays.
        /// </summary>
        public LookupTableValue Value
        {
            get { return _value; }
            set
            {
                _value = value;
                SubscribeArrays();
            }
        }

        public LookupTableDescriptor Descriptor { get { return _descriptor; } }
        public ParameterName Name { get { return _descriptor.Name; } }
        public IArrayParameter OutputArray { get { return _value.OutputArray; } }
        public IArrayParameter[] IndexArrays { get { return _value.IndexArrays; } }
        public ParameterName[] InputParameterNames { get { return _descriptor.InputParameterNames; } }
        public IEnumerable<IArrayParameter> AllArrays { get { return _value.Arrays; } }
        public bool IsValued { get { return AllArrays.All(a => a.IsValued); } }
        public bool IsHidden { get { return _descriptor.IsHidden; } }
        public bool IsReadRestricted { get { return AllArrays.Any(a => a.IsReadRestricted); } }
        public bool IsWriteRestricted { get { return AllArrays.Any(a => a.IsWriteRestricted); } }
        public bool IsWriting { get { return AllArrays.Any(a => a.IsWriting); } }
        public bool HasChanges { get { return AllArrays.Any(a => ChangeStatus.HasParameterChanges(a)); } }

        public DateTime ValueUpdatedTime
        {
            get { return AllArrays.Max(a => a.ValueUpdatedTime); }
            set { foreach (IArrayParameter array in AllArrays) array.ValueUpdatedTime = value; }
        }

        public void UpdateValue()
        {
            UpdateValue(UpdateGroup.DefaultPriority);
        }

        public void UpdateValue(int priority)
        {
            foreach (IArrayParameter array in AllArrays) array.UpdateValue(priority);
        }

        public void AbortWriteRequest()
        {
            foreach (IArrayParameter array in AllArrays) array.AbortWriteRequest();
        }

        /// <summary>
        /// Writes the index arrays, then the output array, of another table of the same shape; stops at the first failure.
        /// </summary>
        public void WriteValues(LookupTableParameter source, WriteFinishedDelegate writeFinished)
        {
            var pairs = new Queue<KeyValuePair<IArrayParameter, IArrayParameter>>(
                AllArrays.Zip(source.AllArrays, (target, from) => new KeyValuePair<IArrayParameter, IArrayParameter>(target, from)));
            WriteNext(pairs, writeFinished);
        }

        private static void WriteNext(Queue<KeyValuePair<IArrayParameter, IArrayParameter>> pairs, WriteFinishedDelegate writeFinished)
        {
            if (pairs.Count == 0)
            {
                if (writeFinished != null) writeFinished(true);
                return;
            }
            KeyValuePair<IArrayParameter, IArrayParameter> pair = pairs.Dequeue();
            pair.Key.WriteValues(0, pair.Value.TextValue.Elements, didSucceed =>
            {
                if (didSucceed) WriteNext(pairs, writeFinished);
                else if (writeFinished != null) writeFinished(false);
            });
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            foreach (IArrayParameter array in AllArrays) pollingGroup.Add(array, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            foreach (IArrayParameter array in AllArrays) pollingGroup.Remove(array, user);
        }

        public bool IsComparableTo(IParameter other)
        {
            var table = other as LookupTableParameter;
            return table != null && table._value.Arrays.Length == _value.Arrays.Length
                && table.AllArrays.Zip(AllArrays, (a, b) => a.IsComparableTo(b)).All(c => c);
        }

        public bool HasSameValueAs(IParameter other)
        {
            var table = other as LookupTableParameter;
            return table != null && table._value.Arrays.Length == _value.Arrays.Length
                && table.AllArrays.Zip(AllArrays, (a, b) => a.HasSameValueAs(b)).All(c => c);
        }

        public string[] GetMatchingValues(string searchExpression, RegexOptions options)
        {
            return AllArrays.SelectMany(a => a.GetMatchingValues(searchExpression, options)).ToArray();
        }

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            IArrayParameter[] indexes = IndexArrays;
            if (indexes.Length == 1)
            {
                formatter.RenderLookupTable2DParameter(indexes[0].Name, indexes[0].FormattedValues(numberFormat, cultureInfo), indexes[0].Units,
                    OutputArray.Name, OutputArray.FormattedValues(numberFormat, cultureInfo), OutputArray.Units);
            }
            else if (indexes.Length == 2)
            {
                formatter.RenderLookupTable3DParameter(indexes[0].Name, indexes[0].FormattedValues(numberFormat, cultureInfo), indexes[0].Units,
                    indexes[1].Name, indexes[1].FormattedValues(numberFormat, cultureInfo), indexes[1].Units,
                    OutputArray.Name, OutputArray.FormattedValues(numberFormat, cultureInfo), OutputArray.Units);
            }
            else
            {
                foreach (IArrayParameter array in AllArrays) array.Export(formatter, numberFormat, cultureInfo);
            }
        }

        private void SubscribeArrays()
        {
            foreach (IArrayParameter array in AllArrays)
            {
                array.ValueUpdated -= ArrayValueUpdated;
                array.SubscribeValueUpdatedNoImmediateCallback(ArrayValueUpdated);
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            SubscribeArrays();
        }

        private void ArrayValueUpdated(IUpdateValue array)
        {
            if (_valueUpdated != null && IsValued) _valueUpdated(this);
        }
    }

    /// <summary>
    /// One field of a bit vector parameter: its value is cut from the base value, and a write puts the
    /// field into the base's current value and writes the base.
    /// </summary>
    [Serializable]
    public class BitFieldParameter : IBasicParameter, ISessionBound
    {
        private readonly ParameterDescriptor _descriptor;
        protected readonly IBasicParameter _baseParameter;
        private readonly IBitFieldDataTypeDescriptor _field;
        [NonSerialized]
        private Action<IUpdateValue> _valueUpdated;

        public BitFieldParameter(ParameterDescriptor descriptor, IBasicParameter baseParameter)
        {
            _descriptor = descriptor;
            _baseParameter = baseParameter;
            _field = descriptor.DataTypeDescriptor as IBitFieldDataTypeDescriptor;
            _baseParameter.SubscribeValueUpdatedNoImmediateCallback(BaseValueUpdated);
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
        public TextValue TextValue { get { return IsValued ? FromBase(_baseParameter.TextValue) : null; } }
        public string ValueAsString(string numberFormat = null, CultureInfo cultureInfo = null)
        {
            return IsValued ? TextValue.AsString() : string.Empty;
        }

        public virtual bool IsValidValue(TextValue value)
        {
            return value != null && _descriptor.CanParse(value);
        }

        public bool IsValidPartialValue(TextValue value)
        {
            return value != null && _descriptor.IsPartialInputValid(value);
        }

        public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
        {
            return ParameterText.WriteConstraint(_descriptor, numberFormat, cultureInfo);
        }

        public bool IsComparableTo(IParameter other)
        {
            var field = other as BitFieldParameter;
            return field != null && Equals(field._descriptor.DataTypeDescriptor, _descriptor.DataTypeDescriptor);
        }

        public bool HasSameValueAs(IParameter other)
        {
            var field = other as IBasicParameter;
            return field != null && ParameterText.Same(TextValue, field.TextValue);
        }

        public string[] GetMatchingValues(string searchExpression, RegexOptions options)
        {
            return ParameterText.Matching(TextValue, searchExpression, options);
        }

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _baseParameter.SubscribeValueUpdatedNoImmediateCallback(BaseValueUpdated);
        }
        public string Units { get { return _descriptor.Units; } }
        public bool IsValued { get { return _baseParameter.IsValued; } }
        public bool IsHidden { get { return _descriptor.IsHidden; } }
        public bool IsDerived { get { return true; } }
        public bool IsWriting { get { return _baseParameter.IsWriting; } }
        public bool IsWriteable { get { return !_descriptor.IsReadOnly && _baseParameter.IsWriteable; } }
        public bool IsReadRestricted { get { return _baseParameter.IsReadRestricted; } }
        public bool IsWriteRestricted { get { return _baseParameter.IsWriteRestricted; } }
        public DateTime ValueUpdatedTime { get { return _baseParameter.ValueUpdatedTime; } set { _baseParameter.ValueUpdatedTime = value; } }
        ISession ISessionBound.Session { get { return Updating.ParameterPollingGroup.SessionOf(_baseParameter); } }

        public void UpdateValue()
        {
            _baseParameter.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            _baseParameter.UpdateValue(priority);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, UpdateGroup.DefaultPriority, writeLock);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            if (!_baseParameter.IsValued)
            {
                if (writeFinished != null) writeFinished(false);
                return;
            }
            _baseParameter.WriteValue(ToBase(value, _baseParameter), writeFinished, priority, writeLock);
        }

        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue2(value, writeFinished, UpdateGroup.DefaultPriority, writeLock);
        }

        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            if (!_baseParameter.IsValued)
            {
                if (writeFinished != null) writeFinished(false);
                return;
            }
            _baseParameter.WriteValue2(ToBase(value, _baseParameter), writeFinished, priority, writeLock);
        }

        public void AbortWriteRequest()
        {
            _baseParameter.AbortWriteRequest();
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Add(_baseParameter, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            pollingGroup.Remove(_baseParameter, user);
        }

        private void BaseValueUpdated(IUpdateValue baseParameter)
        {
            if (_valueUpdated != null) _valueUpdated(this);
        }

        protected virtual TextValue FromBase(TextValue baseValue)
        {
            return new TextValue(_field.ExtractFieldValue(baseValue));
        }

        protected virtual TextValue ToBase(TextValue value, IBasicParameter baseParameter)
        {
            return _field.InsertFieldValue(value, baseParameter.TextValue);
        }
    }

    /// <summary>
    /// A computed parameter: its value is the base value through its expression, and a write goes
    /// to the base through the inverse expression.
    /// </summary>
    [Serializable]
    public class ComputedParameter : BitFieldParameter
    {
        public ComputedParameter(ParameterDescriptor descriptor, IBasicParameter baseParameter) : base(descriptor, baseParameter)
        {
        }

        protected override TextValue FromBase(TextValue baseValue)
        {
            return Descriptor.ExpressionDescriptor.Evaluate(baseValue, null, CultureInfo.InvariantCulture);
        }

        protected override TextValue ToBase(TextValue value, IBasicParameter baseParameter)
        {
            return Descriptor.ExpressionDescriptor.InverseEvaluate(value, CultureInfo.InvariantCulture, baseParameter.Descriptor.DataTypeDescriptor);
        }

        /// <summary>
        /// The value parses and its base value is valid for the base parameter; a base value the base's type cannot hold is not.
        /// </summary>
        public override bool IsValidValue(TextValue value)
        {
            try
            {
                return base.IsValidValue(value) && _baseParameter.IsValidValue(ToBase(value, _baseParameter));
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }
    }
}
