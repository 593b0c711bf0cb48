/*
 * Caches one logic-manager parameter that is read from and written to a CANopen device by SDO,
 * addressed by the descriptor's multiplexor. Reads and writes go through the session's connection.
 * Their completion callbacks store the new value and raise ValueUpdated, and a finished write also
 * reports its success to the caller's delegate. Changing the session, or the session reconnecting,
 * drops the cached value and the operations in flight, so Value is null until the next read. A
 * pending read can be replaced by a more urgent one, and only one write may be pending.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Utility;
using ISignal = Obtanix.DataAccess.ISignal;

namespace Obtanix.CanOpen
{
    internal class LogicManagerParameterValueCache : ILogicManagerParameterValueCache
    {
        private readonly LogicManagerDescriptor _descriptor;
        private Session _session;
        private LogicManagerValue _value;
        private SdoUpload _readOperation;
        private SdoDownload _writeOperation;
        private WriteFinishedDelegate _writeFinished;
        private int _currentPriority = int.MaxValue;
        /// <summary>
        /// Assigns through the Session setter so the Reconnecting subscription is made.
        /// </summary>
        public LogicManagerParameterValueCache(Session session, LogicManagerDescriptor descriptor)
        {
            _descriptor = descriptor;
            Session = session;
        }

        public event Action<IUpdateValue> ValueUpdated;

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        public LogicManagerValue Value { get { return _value; } }
        /// <summary>
        /// Order matters here: operations are aborted while the old session is still set, so the
        /// aborts reach its connection. A null value is accepted, and any other session type throws
        /// InvalidCastException.
        /// </summary>
        public ISession Session
        {
            get { return _session; }
            set
            {
                _value = null;
                if (_session != null)
                {
                    _session.Reconnecting -= SessionReconnecting;
                    AbortReadRequest();
                    AbortWriteRequest();
                }
                _session = (Session)value;
                if (_session != null)
                {
                    _session.Reconnecting += SessionReconnecting;
                }
            }
        }

        public bool IsReadRestricted { get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); } }
        public bool IsWriteRestricted { get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); } }

        public void BeUnvalued()
        {
            _value = null;
            AbortReadRequest();
        }

        /// <summary>
        /// Throws InvalidOperationException while a write is pending and ArgumentException for a
        /// value that fails validation; nothing is sent in either case. The serialized stream is
        /// rewound so the download starts at the first byte.
        /// </summary>
        public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority)
        {
            if (IsWriting)
            {
                Trace.WriteLine(DateTime.Now + " : Parameter: " + _descriptor.Name + " already has a write request delegate pending.");
                throw new InvalidOperationException("Parameter: " + _descriptor.Name + " already has a write request delegate pending.");
            }
            if (!LogicManagerValue.IsValid(value, _descriptor))
            {
                Trace.WriteLine("Invalid LogicManagerValue being set on LogicManagerParameter: " + _descriptor.Name.DisplayName);
                throw new ArgumentException("Invalid LogicManager value: " + value);
            }
            DataStream stream = new MemoryDataStream();
            value.WriteToStream(stream);
            stream.Position = 0;
            _writeOperation = new SdoDownload(_descriptor.CommunicationProperties.CANopenMultiplexor.Value, WriteOperationFinished, stream);
            _session.Connection.Send(_writeOperation, priority);
            _writeFinished = writeFinished;
        }

        public bool WriteAllowed { get { return _session != null && _session.Connection != null; } }
        public bool IsWriting { get { return _writeOperation != null; } }

        public void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            _readOperation = null;
        }

        public void AbortWriteRequest()
        {
            AbortOperation(_writeOperation);
            _writeOperation = null;
            _writeFinished = null;
        }

        public bool HasChanges { get; private set; }

        public void ClearChanges()
        {
        }

        public event Action Changed;

        public void UpdateValue()
        {
            UpdateValue(UpdateGroup.DefaultPriority);
        }

        /// <summary>
        /// Lower numbers are more urgent. Example: a read pending at 10 is aborted and reissued for
        /// a request at 3, but kept for a request at 10 or higher. Nothing is sent without a
        /// connected session.
        /// </summary>
        public void UpdateValue(int priority)
        {
            if (IsUpdating && priority >= _currentPriority || _session == null || !_session.IsConnected)
            {
                return;
            }
            if (IsUpdating && priority < _currentPriority)
            {
                AbortReadRequest();
            }
            _currentPriority = priority;
            _readOperation = new SdoUpload(_descriptor.CommunicationProperties.CANopenMultiplexor.Value, ReadOperationFinished);
            _session.Connection.Send(_readOperation, priority);
        }

        public int GetReplySize { get { return 0; } }

        public DateTime ValueUpdatedTime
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

        private bool IsUpdating { get { return _readOperation != null; } }

        /// <summary>
        /// A failed transfer and a reply that can't be parsed both leave the cached value null, and
        /// listeners are notified in every case.
        /// </summary>
        private void ReadOperationFinished(IMessageExchange readOperation, DataStream dataStream)
        {
            try
            {
                SetValue(readOperation.DidSucceed ? new LogicManagerValue(dataStream, _descriptor) : null);
            }
            catch (Exception)
            {
                SetValue(null);
            }
        }

        /// <summary>
        /// Clears the read before notifying, so a listener can start another read.
        /// </summary>
        private void SetValue(LogicManagerValue newValue)
        {
            _value = newValue;
            _readOperation = null;
            if (ValueUpdated != null)
            {
                ValueUpdated(this);
            }
        }

        /// <summary>
        /// Does nothing without a connected session; the caller clears its own field afterwards.
        /// </summary>
        private void AbortOperation(IMessageExchange operation)
        {
            if (_session == null || !_session.IsConnected)
            {
                return;
            }
            _session.Connection.Abort(operation);
        }

        /// <summary>
        /// On success, the cached value is rebuilt from the written bytes, but only when
        /// ValueUpdated has listeners.
        /// </summary>
        private void WriteOperationFinished(IMessageExchange sender, DataStream writtenValue)
        {
            _writeOperation = null;
            if (sender.DidSucceed && ValueUpdated != null)
            {
                _value = new LogicManagerValue(writtenValue, _descriptor);
            }
            if (ValueUpdated != null)
            {
                ValueUpdated(this);
            }
            // The delegate is copied and cleared before it runs, so a WriteValue called from
            // inside it keeps its own new delegate.
            if (_writeFinished != null)
            {
                var writeFinished = _writeFinished;
                _writeFinished = null;
                writeFinished(sender.DidSucceed);
            }
        }

        /// <summary>
        /// Forgets the value and the operations without sending aborts, so IsWriting and IsUpdating
        /// read false and new requests are accepted.
        /// </summary>
        void SessionReconnecting(DataAccess.ISession session)
        {
            _value = null;
            _readOperation = null;
            _writeOperation = null;
            _writeFinished = null;
        }
    }
}
