/*
 * Caches the elements of one array parameter read from and written to a device over an XCP
 * connection. Reads and writes are queued on the session's connection as operations, and their
 * completion callbacks copy results into the shared element array and raise ValueUpdated. At most
 * one read and one write are tracked at a time. A read request with a lower priority number
 * replaces a pending one. Changing Session cancels whatever is in flight.
 */
using System;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    /// <summary>
    /// An element slot holding null means that element has not been read yet, or was discarded.
    /// </summary>
    internal class ArrayParameterValueCache : IArrayParameterValueCache, IUpdateValue
    {
        readonly ParameterDescriptor _descriptor;
        TextValue[] _values;
        Session _session;
        ReadArray _readOperation;
        WriteArray _writeOperation;
        WriteFinishedDelegate _writeFinished;
        /// <summary>
        /// Holds the priority of the last read issued and starts at int.MaxValue, so the first
        /// UpdateValue always passes the priority check.
        /// </summary>
        int _currentPriority = int.MaxValue;

        public ArrayParameterValueCache(Session session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            // The cache length is fixed here from the descriptor's array size, and every element
            // starts null, which means not valued.
            _values = new TextValue[((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size];
            // Goes through the Session setter, so the abort calls run once here, while no
            // operations exist yet.
            Session = session;
        }

        public event Action<IUpdateValue> ValueUpdated;

        /// <summary>
        /// Only adds the handler; nothing is raised at subscription time, so callers see values
        /// only on the next read or write completion.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            this.ValueUpdated += valueUpdated;
        }

        public TextValue GetElementValue(uint index)
        {
            // Returns null for an element that has not been read, and an index outside the array
            // size throws.
            return _values[(int)index];
        }

        public TextValue TextValue
        {
            get
            {
                // Combines the elements only when every slot is filled, so a partly read array is
                // never returned as a value.
                if (!IsValued)
                    throw new InvalidOperationException("Parameter is not valued");
                return new TextValue(_values);
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public bool IsValued
        {
            get
            {
                // True only when no slot is null; an array of size zero has no null element and so
                // counts as valued.
                return !Array.Exists(_values, element => element == null);
            }
        }

        public void BeUnvalued()
        {
            for (int index = 0; index < _values.Length; index++)
                _values[index] = null;
            // Also cancels an outstanding read, so a late reply cannot refill the slots that were
            // just cleared.
            AbortReadRequest();
        }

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

        void AbortOperation(XcpOperation operation)
        {
            // With no connected session the operation is not sent an abort; the caller still drops
            // its reference, so the completion callback returns early.
            if ((operation == null) || (_session == null) || (!_session.IsConnected))
                return;
            _session.Connection.Abort(operation);
        }

        public bool IsWriting
        {
            get { return _writeOperation != null; }
        }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // Only one write may be in flight, since its completion and callback live in single
            // fields.
            if(this.IsWriting)
                throw new InvalidOperationException();
            ArrayDescriptor dataTypeDescriptor = (ArrayDescriptor)_descriptor.DataTypeDescriptor;
            // The device address of the first written element is the parameter base address plus
            // the index times the element byte size; for example, base 0x1000, beginIndex 3 and
            // 4-byte elements give 0x100C.
            uint xcpAddress = _descriptor.CommunicationProperties.XcpAddress.Value + beginIndex * (uint)dataTypeDescriptor.DeviceDataType.ByteCount;
            _writeOperation = new WriteArray(xcpAddress, _session.Connection.IsLittleEndian,
                _session.Connection.MaximumBlockSize, _session.Connection.MinimumBlockSeperationTime,
                beginIndex, newValues, _descriptor.DataTypeDescriptor, this.WriteOperationFinished);
            _session.Connection.Execute( _writeOperation, priority);
            _writeFinished = writeFinished;
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValues(beginIndex, newValues, writeFinished, priority, null);
        }

        /// <summary>
        /// Runs when the write completes and updates the cache only if the write is still tracked;
        /// after AbortWriteRequest the field is null and the reply is dropped.
        /// </summary>
        void WriteOperationFinished(XcpOperation writeOperation)
        {
            if(_writeOperation == null)
                return;
            WriteArray operation = _writeOperation;
            _writeOperation = null;
            // On failure the device content is uncertain, so a fresh read is requested to
            // resynchronize the cache.
            if (!operation.DidSucceed)
            {
                Trace.WriteLine(_descriptor.Name + " WriteValue failed.", "XCP");
                this.UpdateValue();
            }
            else
            {
                try
                {
                    // Stores the written values locally rather than reading them back from the
                    // device.
                    this.SetValues(operation.BeginIndex, operation.Values);
                    this.IndicateValueUpdated();
                }
                catch(Exception)
                {
                    // If the copy throws, for example 3 values at beginIndex 6 in an 8-element
                    // array, the cache falls back to reading the device.
                    UpdateValue();
                }

                var changed = this.Changed;
                if(changed != null)
                    changed();
            }

            if(_writeFinished == null)
                return;
            // The callback is cleared before it is invoked, so a new WriteValues started from
            // inside it keeps its own callback.
            WriteFinishedDelegate writeFinishedDelegat = _writeFinished;
            _writeFinished = null;
            writeFinishedDelegat(writeOperation.DidSucceed);
        }

        void SetValues(uint beginIndex, TextValue[] deviceValues)
        {
            // Copies deviceValues.Length entries starting at beginIndex; a range beyond the cache
            // length makes Array.Copy throw.
            System.Array.Copy(deviceValues, 0, _values, (int)beginIndex, deviceValues.Length);
        }

        public bool IsReadRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        public bool IsWriteRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
        }

        public bool IsMultiParameterArray
        {
            get { return false; }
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

        public void UpdateValue(int priority)
        {
            // Skips the request while a read of equal or more urgent priority (a lower or equal
            // number) is pending, or when there is no connected session.
            if ((IsUpdating && priority >= _currentPriority) || (_session == null) || !_session.IsConnected)
                return;
            // A more urgent request (a smaller number) cancels the pending read and reissues it.
            // For example, a pending read at 5 is replaced by a request at 2, while a second
            // request at 5 is ignored.
            if (IsUpdating && (priority < _currentPriority))
                AbortReadRequest();
            _currentPriority = priority;
            // Always reads the whole array from the parameter base address, whatever range was
            // last written.
            _readOperation = new ReadArray(_descriptor.CommunicationProperties.XcpAddress.Value,
                                            _descriptor.DataTypeDescriptor, this.ReadOperationFinished);
            _session.Connection.Execute( _readOperation, _currentPriority);
        }

        bool IsUpdating
        {
            get { return _readOperation != null; }
        }

        void ReadOperationFinished(XcpOperation readOperation)
        {
            // Null or a different pending read means this read was aborted or superseded, so its
            // reply is ignored.
            if(_readOperation == null || !ReferenceEquals(readOperation, _readOperation))
                return;
            // The field is cleared before the values are handled, so UpdateValue calls made from
            // ValueUpdated handlers can start a new read.
            ReadArray operation = _readOperation;
            _readOperation = null;
            if(!operation.DidSucceed)
            {
                Trace.WriteLine(_descriptor.Name + " ReadValue failed.", "XCP");
            }

            try
            {
                // On success all elements are replaced starting at index 0. Failure or a copy
                // exception leaves every element null.
                if(operation.DidSucceed)
                    this.SetValues(0U, operation.Value.Elements);
                else
                    this.BeUnvalued();
            }
            catch(Exception)
            {
                BeUnvalued();
            }

            // Raised after both success and failure, so listeners must check IsValued.
            IndicateValueUpdated();
        }

        void IndicateValueUpdated()
        {
            if(ValueUpdated != null)
                ValueUpdated(this);
        }

        public ISession Session
        {
            get { return _session; }
            set
            {
                // Pending operations belong to the old session's connection, so they are cancelled
                // before the session is replaced.
                AbortReadRequest();
                AbortWriteRequest();
                // Anything that is not an XCP Session becomes null, which makes UpdateValue return
                // without reading.
                _session = value as Session;
            }
        }


        public DateTime ValueUpdatedTime { get; set; }

    }
}
