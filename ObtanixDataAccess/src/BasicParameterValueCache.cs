// Base of the protocol caches of basic (single value) parameters.
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Holds the last value read from or written to the device. The protocol subclass starts reads
    /// (UpdateValue) and writes (BeginWrite) and reports them with ReadValueFinished/UpdateFinished and
    /// WriteOperationFinished. A session that starts reconnecting makes the value unknown.
    /// </summary>
    public abstract class BasicParameterValueCache : IBasicParameterValueCache
    {
        private readonly ParameterDescriptor _descriptor;
        private ISession _session;
        private TextValue _value;
        private WriteFinishedDelegate _writeFinished;
        private bool _hasChanges;

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed;

        /// <summary>
        /// SessionAssigned is not called from here: the derived cache is not built yet.
        /// </summary>
        protected BasicParameterValueCache(ISession session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            AttachSession(session);
        }

        protected BasicParameterValueCache(BasicParameterValueCache other)
        {
            _descriptor = other._descriptor;
            _value = other._value;
            ValueUpdatedTime = other.ValueUpdatedTime;
            AttachSession(other._session);
        }

        public abstract IBasicParameterValueCache Clone();
        public abstract void UpdateValue(int priority);
        public abstract void AbortReadRequest();
        public abstract bool IsWriting { get; }
        protected abstract void BeginWrite(TextValue value, int priority, object writeLock = null);
        protected abstract void AbortWrite();

        /// <summary>
        /// Second step of a two-step write; protocols without one write the value again.
        /// </summary>
        protected virtual void BeginWrite2(TextValue value, int priority, object writeLock)
        {
            BeginWrite(value, priority, writeLock);
        }

        protected virtual void SessionAssigned()
        {
        }

        public ParameterDescriptor Descriptor { get { return _descriptor; } }

        public ISession Session
        {
            get { return _session; }
            set
            {
                AttachSession(value);
                if (_session != null) SessionAssigned();
            }
        }

        private void AttachSession(ISession session)
        {
            if (_session != null) _session.Reconnecting -= SessionReconnecting;
            _session = session;
            if (_session != null) _session.Reconnecting += SessionReconnecting;
        }

        public TextValue TextValue { get { return _value; } }
        public bool IsValued { get { return _value != null; } }
        public DateTime ValueUpdatedTime { get; set; }

        public bool IsReadRestricted
        {
            get { return _session != null && !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        public bool IsWriteRestricted
        {
            get { return _session != null && !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }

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

        public void BeUnvalued()
        {
            _value = null;
            AbortReadRequest();
        }

        /// <summary>
        /// Only one write may be pending at a time.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            StartWrite(writeFinished);
            BeginWrite(value, priority, writeLock);
        }

        public void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            StartWrite(writeFinished);
            BeginWrite2(value, priority, writeLock);
        }

        private void StartWrite(WriteFinishedDelegate writeFinished)
        {
            if (IsWriting)
            {
                throw new InvalidOperationException("Parameter: " + _descriptor.Name + " already has a write request pending.");
            }
            _writeFinished = writeFinished;
        }

        public void AbortWriteRequest()
        {
            _writeFinished = null;
            AbortWrite();
        }

        /// <summary>
        /// A failed read leaves the value unknown; listeners hear of it either way.
        /// </summary>
        public void ReadValueFinished(bool didSucceed, TextValue value)
        {
            _value = didSucceed ? value : null;
            if (didSucceed) ValueUpdatedTime = DateTime.Now;
            SignalValueUpdated();
        }

        protected void UpdateFinished(bool didSucceed, DataStream dataStream)
        {
            TextValue value = null;
            if (didSucceed)
            {
                try
                {
                    value = _descriptor.DataTypeDescriptor.ReadValueFromStream(dataStream);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Invalid value for " + _descriptor.Name + ": " + e.Message, "DataAccess");
                    didSucceed = false;
                }
            }
            ReadValueFinished(didSucceed, value);
        }

        protected void WriteOperationFinished(bool didSucceed, DataStream writtenValue)
        {
            TextValue value = null;
            if (didSucceed && writtenValue != null)
            {
                writtenValue.Position = 0;
                value = _descriptor.DataTypeDescriptor.ReadValueFromStream(writtenValue);
            }
            WriteOperationFinished(didSucceed, value);
        }

        protected void WriteOperationFinished(bool didSucceed, TextValue writtenValue)
        {
            WriteFinishedDelegate writeFinished = _writeFinished;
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

        private void SignalValueUpdated()
        {
            if (ValueUpdated != null) ValueUpdated(this);
        }

        private void SessionReconnecting(ISession session)
        {
            BeUnvalued();
            SignalValueUpdated();
        }
    }
}
