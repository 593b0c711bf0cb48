// Editing buffer: parameters whose writes stay in the buffer until written to the device document.
using System;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.BufferedEditing
{
    /// <summary>
    /// Builds buffer parameters over the parameters of an original (device) document. A buffer
    /// parameter takes the original's values while allowParameterUpdates says so; a write only
    /// changes the buffer and marks it changed. The changed values reach the device through the
    /// buffer document's ParameterWriter.
    /// </summary>
    public class ParameterBuilder : IParameterBuilder
    {
        private readonly IParameterDocument _original;
        private readonly Func<bool> _allowParameterUpdates;

        public ParameterBuilder(IParameterDocument original, Func<bool> allowParameterUpdates)
        {
            _original = original;
            _allowParameterUpdates = allowParameterUpdates;
        }

        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            IBasicParameter original = _original.Parameter(descriptor);
            return original == null ? null : new BasicParameter(new BufferedValueCache(session, descriptor, original, _allowParameterUpdates), descriptor, paramDocument);
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            IArrayParameter original = _original.GetArrayParameter(descriptor.Name);
            return original == null ? null : new ArrayParameter(new BufferedArrayCache(session, original, _allowParameterUpdates), descriptor, paramDocument);
        }

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session)
        {
            return _original.GetEventStatusParameter(descriptor.Name);
        }

        public bool IsCompatibleWithSession(ISession session)
        {
            return _original.IsCompatibleWithSession(session);
        }
    }

    internal sealed class BufferedValueCache : BasicParameterValueCache
    {
        private readonly IBasicParameter _original;
        private readonly Func<bool> _allowParameterUpdates;

        public BufferedValueCache(ISession session, ParameterDescriptor descriptor, IBasicParameter original, Func<bool> allowParameterUpdates)
            : base(session, descriptor)
        {
            _original = original;
            _allowParameterUpdates = allowParameterUpdates;
            _original.SubscribeValueUpdatedNoImmediateCallback(OriginalUpdated);
            if (_original.IsValued) ReadValueFinished(true, _original.TextValue);
        }

        private BufferedValueCache(BufferedValueCache other) : base(other)
        {
            _original = other._original;
            _allowParameterUpdates = other._allowParameterUpdates;
        }

        public override IBasicParameterValueCache Clone() { return new BufferedValueCache(this); }
        public override bool IsWriting { get { return false; } }
        public override void AbortReadRequest() { }
        protected override void AbortWrite() { }

        /// <summary>
        /// Reads the device while updates are allowed; otherwise reports the buffered value at once.
        /// </summary>
        public override void UpdateValue(int priority)
        {
            if (_allowParameterUpdates()) _original.UpdateValue(priority);
            else ReadValueFinished(IsValued, TextValue);
        }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            WriteOperationFinished(true, value);
        }

        private void OriginalUpdated(IUpdateValue original)
        {
            if (_allowParameterUpdates()) ReadValueFinished(_original.IsValued, _original.TextValue);
        }
    }

    internal sealed class BufferedArrayCache : IArrayParameterValueCache
    {
        private readonly IArrayParameter _original;
        private readonly Func<bool> _allowParameterUpdates;
        private TextValue _value;
        private bool _hasChanges;

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        public BufferedArrayCache(ISession session, IArrayParameter original, Func<bool> allowParameterUpdates)
        {
            Session = session;
            _original = original;
            _allowParameterUpdates = allowParameterUpdates;
            _original.SubscribeValueUpdatedNoImmediateCallback(OriginalUpdated);
            _value = _original.IsValued ? _original.TextValue : null;
        }

        public ISession Session { get; private set; }
        public TextValue TextValue { get { return _value; } }
        public bool IsValued { get { return _value != null; } }
        public bool IsWriting { get { return false; } }
        public bool IsReadRestricted { get { return _original.IsReadRestricted; } }
        public bool IsWriteRestricted { get { return _original.IsWriteRestricted; } }
        public bool IsMultiParameterArray { get { return _original.IsMultiParameterArray; } }
        public bool HasChanges { get { return _hasChanges; } }
        public DateTime ValueUpdatedTime { get; set; }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) { ValueUpdated += valueUpdated; }
        public TextValue GetElementValue(uint index) { return _value == null ? null : _value[index]; }
        public void BeUnvalued() { _value = null; }
        public void AbortReadRequest() { }
        public void AbortWriteRequest() { }

        public void ClearChanges()
        {
            _hasChanges = false;
            if (Changed != null) Changed();
        }

        public void UpdateValue()
        {
            UpdateValue(UpdateGroup.DefaultPriority);
        }

        public void UpdateValue(int priority)
        {
            if (_allowParameterUpdates()) _original.UpdateValue(priority);
            else Signal();
        }

        /// <summary>
        /// Replaces the elements from beginIndex on; the buffer must already hold a value.
        /// </summary>
        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            if (_value == null)
            {
                if (writeFinished != null) writeFinished(false);
                return;
            }
            TextValue[] elements = _value.Elements.ToArray();
            Array.Copy(newValues, 0, elements, beginIndex, Math.Min(newValues.Length, elements.Length - (int)beginIndex));
            _value = new TextValue(elements);
            ValueUpdatedTime = DateTime.Now;
            _hasChanges = true;
            if (writeFinished != null) writeFinished(true);
            Signal();
            if (Changed != null) Changed();
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
        }

        private void OriginalUpdated(IUpdateValue original)
        {
            if (!_allowParameterUpdates()) return;
            _value = _original.IsValued ? _original.TextValue : null;
            ValueUpdatedTime = DateTime.Now;
            Signal();
        }

        private void Signal()
        {
            if (ValueUpdated != null) ValueUpdated(this);
        }
    }
}
