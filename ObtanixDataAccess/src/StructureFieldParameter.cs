// A field of a structure parameter (of a settings file or a device), seen as a basic parameter.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Its value is cut from the value of the structure parameter of the same document; a write puts
    /// the field into the structure's value and writes the structure.
    /// </summary>
    [Serializable]
    public class StructureFieldParameter : INumericParameter
    {
        private readonly StructureFieldParameterDescriptor _descriptor;
        [NonSerialized]
        private IParameterDocument _parameterDocument;
        [NonSerialized]
        private Action<IUpdateValue> _valueUpdated;
        [NonSerialized]
        private StructureParameter _subscribedStructure;

        public StructureFieldParameter(StructureFieldParameterDescriptor descriptor, IParameterDocument parameterDocument)
        {
            _descriptor = descriptor;
            _parameterDocument = parameterDocument;
        }

        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                SubscribeValueUpdatedNoImmediateCallback(value);
                if (IsValued) value(this);
            }
            remove { _valueUpdated -= value; }
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            _valueUpdated += valueUpdated;
            StructureParameter structure = Structure;
            if (structure != null && structure != _subscribedStructure)
            {
                _subscribedStructure = structure;
                structure.SubscribeValueUpdatedNoImmediateCallback(StructureUpdated);
            }
        }

        private StructureParameter Structure
        {
            get { return _parameterDocument == null ? null : _parameterDocument.GetStructureParameter(_descriptor.BaseParameterName); }
        }

        public ParameterDescriptor Descriptor { get { return _descriptor; } }
        public ParameterName Name { get { return _descriptor.Name; } }
        public bool IsHidden { get { return _descriptor.IsHidden; } }
        public bool IsDerived { get { return true; } }
        public string Units { get { return _descriptor.Units; } }
        public bool IsValued { get { return Structure != null && Structure.IsValued; } }
        public bool IsWriting { get { return Structure != null && Structure.IsWriting; } }
        public bool IsReadRestricted { get { return Structure != null && Structure.IsReadRestricted; } }
        public bool IsWriteRestricted { get { return Structure != null && Structure.IsWriteRestricted; } }
        public bool IsWriteable { get { return !_descriptor.IsReadOnly && !IsWriteRestricted; } }

        public TextValue TextValue
        {
            get { return IsValued ? Structure.Descriptor.DataType.ExtractFieldValue(Structure.TextValue, _descriptor.Index) : null; }
        }

        public DateTime ValueUpdatedTime
        {
            get { return Structure == null ? DateTime.MinValue : Structure.ValueUpdatedTime; }
            set { if (Structure != null) Structure.ValueUpdatedTime = value; }
        }

        public void UpdateValue()
        {
            if (Structure != null) Structure.UpdateValue();
        }

        public void UpdateValue(int priority)
        {
            if (Structure != null) Structure.UpdateValue(priority);
        }

        public void AbortWriteRequest()
        {
            if (Structure != null) Structure.AbortWriteRequest();
        }

        /// <summary>
        /// The value parses and, for a number, lies within the field's constant limits (by default what its type holds).
        /// </summary>
        public bool IsValidValue(TextValue value)
        {
            var numeric = _descriptor.DataTypeDescriptor as INumericDescriptor;
            return value != null && _descriptor.CanParse(value) && (numeric == null || BasicParameter.IsWithinConstant(numeric, _descriptor.Minimum, _descriptor.Maximum, value));
        }

        public bool IsValidPartialValue(TextValue value)
        {
            return value != null && _descriptor.IsPartialInputValid(value);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            StructureParameter structure = Structure;
            if (structure == null || !structure.IsValued)
            {
                if (writeFinished != null) writeFinished(false);
                return;
            }
            structure.WriteValue(structure.Descriptor.DataType.InsertFieldValue(structure.TextValue, value, _descriptor.Index), writeFinished);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValue(value, writeFinished, writeLock);
        }

        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null)
        {
            WriteValue(value, writeFinished, writeLock);
        }

        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValue(value, writeFinished, writeLock);
        }

        public string ValueAsString(string numberFormat = null, CultureInfo cultureInfo = null)
        {
            if (!IsValued) return string.Empty;
            return numberFormat == null ? TextValue.ToString() : Format(TextValue, numberFormat, cultureInfo ?? CultureInfo.CurrentCulture);
        }

        public string Format(TextValue value, string numberFormat, CultureInfo cultureInfo)
        {
            var numeric = _descriptor.DataTypeDescriptor as INumericDescriptor;
            return numeric == null ? value.AsString() : numeric.Format(value, numberFormat, cultureInfo);
        }

        public string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            var numeric = _descriptor.DataTypeDescriptor as INumericDescriptor;
            return numeric == null || !IsValued ? ValueAsString() : numeric.Increment(TextValue, numberFormat, cultureInfo, incrementPercentage);
        }

        public string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            var numeric = _descriptor.DataTypeDescriptor as INumericDescriptor;
            return numeric == null || !IsValued ? ValueAsString() : numeric.Decrement(TextValue, numberFormat, cultureInfo, decrementPercentage);
        }

        public string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo)
        {
            return ParameterText.WriteConstraint(_descriptor, numberFormat, cultureInfo);
        }

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            if (Structure != null) pollingGroup.Add(Structure, user);
        }

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user)
        {
            if (Structure != null) pollingGroup.Remove(Structure, user);
        }

        public bool IsComparableTo(IParameter other)
        {
            var field = other as StructureFieldParameter;
            return field != null && Equals(field._descriptor.DataTypeDescriptor, _descriptor.DataTypeDescriptor);
        }

        public bool HasSameValueAs(IParameter other)
        {
            var basic = other as IBasicParameter;
            return basic != null && Equals(ToText(TextValue), ToText(basic.TextValue));
        }

        public string[] GetMatchingValues(string searchExpression, RegexOptions options)
        {
            if (!IsValued) return new string[0];
            var regex = new Regex(searchExpression, options);
            return TextValue.Elements.Select(e => e.ToString()).Where(s => regex.IsMatch(s)).ToArray();
        }

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo)
        {
            formatter.RenderBasicParameter(Name, ValueAsString(numberFormat, cultureInfo), Units);
        }

        public override string ToString()
        {
            return Name.ToString();
        }

        private static string ToText(TextValue value)
        {
            return value == null ? null : value.ToString();
        }

        private void StructureUpdated(IUpdateValue structure)
        {
            if (_valueUpdated != null) _valueUpdated(this);
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            var documentContext = context.Context as DocumentSerializationContext;
            if (documentContext != null)
                _parameterDocument = documentContext.RetrieveTemporary(null, "IParameterDocument") as IParameterDocument;
        }
    }
}
