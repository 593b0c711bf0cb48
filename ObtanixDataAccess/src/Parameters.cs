// Parameter model: the device values a document exposes, their caches, and polling/updating hooks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public delegate void WriteFinishedDelegate(bool didSucceed);

    /// <summary>
    /// Anything whose value can be read from a device and reported to listeners.
    /// </summary>
    public interface IUpdateValue
    {
        event Action<IUpdateValue> ValueUpdated;
        void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated);
        void UpdateValue(int priority);
        DateTime ValueUpdatedTime { get; set; }
    }

    public interface IParameter
    {
        ParameterName Name { get; }
        bool IsValued { get; }
        bool IsHidden { get; }
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool IsWriting { get; }
        void UpdateValue();
        void AbortWriteRequest();
        void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user);
        void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user);
        bool IsComparableTo(IParameter other);
        bool HasSameValueAs(IParameter other);
        string[] GetMatchingValues(string searchExpression, RegexOptions options);
        void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo);
    }

    public interface IBasicOrArrayParameter : IParameter, IUpdateValue
    {
        ParameterDescriptor Descriptor { get; }
        TextValue TextValue { get; }
        string Units { get; }
        bool IsWriteable { get; }
        bool IsDerived { get; }
        string ValueAsString(string numberFormat = null, CultureInfo cultureInfo = null);
        bool IsValidPartialValue(TextValue value);
        string GetWriteConstraintString(string numberFormat, CultureInfo cultureInfo);
    }

    public interface IBasicParameter : IBasicOrArrayParameter
    {
        bool IsValidValue(TextValue value);
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null);
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, object writeLock = null);
        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
    }

    /// <summary>
    /// A basic parameter shown with a number format and stepped by a percentage of its value.
    /// </summary>
    public interface INumericParameter : IBasicParameter
    {
        string Format(TextValue value, string numberFormat, CultureInfo cultureInfo);
        string GetIncrementedValue(string numberFormat, CultureInfo cultureInfo, uint incrementPercentage);
        string GetDecrementedValue(string numberFormat, CultureInfo cultureInfo, uint decrementPercentage);
    }

    public interface IArrayParameter : IBasicOrArrayParameter
    {
        uint Size { get; }
        bool IsMultiParameterArray { get; }
        bool IsMonotonicRestricted { get; }
        TextValue GetElementValue(uint index);
        string GetValue(uint index, string numberFormat, CultureInfo cultureInfo);
        int[] GetDifferenceIndexes(IArrayParameter other);
        string[] FormattedValues(string numberFormat, CultureInfo cultureInfo);
        void WriteValues(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock = null);
        [Obsolete("Writes without the device's non-volatile prepare step; the values must be saved afterwards.")]
        void WriteValues2(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock = null);
    }

    /// <summary>
    /// Value holder of one parameter: the protocol subclass reads and writes it on its device.
    /// </summary>
    public interface IBasicParameterValueCache : IUpdateValue
    {
        ISession Session { get; set; }
        ParameterDescriptor Descriptor { get; }
        TextValue TextValue { get; }
        bool IsValued { get; }
        bool IsWriting { get; }
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool HasChanges { get; }
        event Action Changed;
        void ClearChanges();
        void BeUnvalued();
        void UpdateValue();
        void AbortReadRequest();
        void AbortWriteRequest();
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        void ReadValueFinished(bool didSucceed, TextValue value);
        IBasicParameterValueCache Clone();
    }

    public interface IArrayParameterValueCache : IUpdateValue
    {
        ISession Session { get; }
        TextValue TextValue { get; }
        bool IsValued { get; }
        bool IsWriting { get; }
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool IsMultiParameterArray { get; }
        bool HasChanges { get; }
        event Action Changed;
        void ClearChanges();
        TextValue GetElementValue(uint index);
        void BeUnvalued();
        void UpdateValue();
        void AbortReadRequest();
        void AbortWriteRequest();
        void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
    }

    public interface IStructureParameterValueCache : IUpdateValue
    {
        ISession Session { get; set; }
        TextValue TextValue { get; }
        bool IsValued { get; }
        bool IsWriting { get; }
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool HasChanges { get; }
        event Action Changed;
        void ClearChanges();
        void BeUnvalued();
        void UpdateValue();
        void AbortReadRequest();
        void AbortWriteRequest();
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority);
    }

    public interface ILogicManagerParameterValueCache : IUpdateValue
    {
        ISession Session { get; set; }
        LogicManagerValue Value { get; }
        bool IsWriting { get; }
        bool WriteAllowed { get; }
        bool IsReadRestricted { get; }
        bool IsWriteRestricted { get; }
        bool HasChanges { get; }
        event Action Changed;
        void ClearChanges();
        void BeUnvalued();
        void UpdateValue();
        void AbortReadRequest();
        void AbortWriteRequest();
        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority);
    }
}
