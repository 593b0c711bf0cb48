// Value holders of settings file parameters (values kept in memory and in the file).
using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// What the setting caches share: no session and no restriction; a read reports the held value
    /// and a write marks it changed. It keeps no serialized state of its own.
    /// </summary>
    [Serializable]
    internal abstract class SettingCacheBase : IUpdateValue
    {
        [NonSerialized]
        private bool _hasChanges;
        [field: NonSerialized]
        public event Action<IUpdateValue> ValueUpdated;
        [field: NonSerialized]
        public event Action Changed;

        public abstract DateTime ValueUpdatedTime { get; set; }
        public ISession Session { get { return null; } set { } }
        public bool IsWriting { get { return false; } }
        public bool IsReadRestricted { get { return false; } }
        public bool IsWriteRestricted { get { return false; } }
        public bool HasChanges { get { return _hasChanges; } }

        public void ClearChanges()
        {
            _hasChanges = false;
            if (Changed != null) Changed();
        }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public void UpdateValue()
        {
            if (ValueUpdated != null) ValueUpdated(this);
        }

        public void UpdateValue(int priority)
        {
            UpdateValue();
        }

        public void BeUnvalued()
        {
        }

        public void AbortReadRequest()
        {
        }

        public void AbortWriteRequest()
        {
        }

        /// <summary>
        /// After the new value is held: reports the write, then the value, then the change.
        /// </summary>
        protected void Written(WriteFinishedDelegate writeFinished)
        {
            ValueUpdatedTime = DateTime.Now;
            if (writeFinished != null) writeFinished(true);
            UpdateValue();
            _hasChanges = true;
            if (Changed != null) Changed();
        }
    }

    /// <summary>
    /// Holds the value of a basic or array setting. Reads report the held value; writes replace it
    /// (an array write replaces the elements from the index given) and mark it changed.
    /// </summary>
    [Serializable]
    internal class SettingValueCache : SettingCacheBase, IBasicParameterValueCache, IArrayParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private TextValue _value;

        public SettingValueCache(ParameterDescriptor descriptor, TextValue value)
        {
            _descriptor = descriptor;
            _value = value;
        }

        public ParameterDescriptor Descriptor { get { return _descriptor; } }
        public TextValue TextValue { get { return _value; } }
        public bool IsValued { get { return _value != null; } }
        public bool IsMultiParameterArray { get { return _descriptor.DataTypeDescriptor is MultiParameterArrayDescriptor; } }
        public override DateTime ValueUpdatedTime { get; set; }

        public TextValue GetElementValue(uint index)
        {
            return _value == null ? null : _value[index];
        }

        public void ReadValueFinished(bool didSucceed, TextValue value)
        {
            if (didSucceed) _value = value;
            UpdateValue();
        }

        public IBasicParameterValueCache Clone()
        {
            return new SettingValueCache(_descriptor, _value);
        }

        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            Write(value, writeFinished);
        }

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            Write(value, writeFinished);
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            TextValue[] elements = (_value ?? _descriptor.InitialValue).Elements;
            if (beginIndex + newValues.Length > elements.Length)
            {
                throw new ArgumentOutOfRangeException("beginIndex", "Writing beyond the end of " + _descriptor.Name);
            }
            Array.Copy(newValues, 0, elements, beginIndex, newValues.Length);
            Write(new TextValue(elements), writeFinished);
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
        }

        private void Write(TextValue value, WriteFinishedDelegate writeFinished)
        {
            _value = value;
            Written(writeFinished);
        }
    }

    /// <summary>
    /// Holds the value of a logic manager setting; it starts at the descriptor's initial value.
    /// </summary>
    [Serializable]
    internal class LogicManagerParameterValueCache : SettingCacheBase, ILogicManagerParameterValueCache
    {
        private LogicManagerValue _value;

        public LogicManagerParameterValueCache(LogicManagerDescriptor descriptor)
        {
            _value = descriptor.InitialValue == null ? null : new LogicManagerValue(descriptor.InitialValue, descriptor);
        }

        public LogicManagerValue Value { get { return _value; } }
        public bool WriteAllowed { get { return true; } }
        public override DateTime ValueUpdatedTime { get; set; }

        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            _value = value;
            Written(writeFinished);
        }
    }
}
