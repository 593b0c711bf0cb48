using System;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Provides implementation of the array parameter cache.
    /// </summary>
    internal class ArrayParameterValueCache : IArrayParameterValueCache, IUpdateValue
    {
        public ArrayParameterValueCache(ISession session, ParameterDescriptor descriptor)
        {
            _descriptor = descriptor;
            // Each slot starts as null, meaning unread; IsValued needs every element non-null.
            _values = new TextValue[((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size];
            Session = session;
        }

        public event Action<IUpdateValue> ValueUpdated;
        public DateTime ValueUpdatedTime { get; set; }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            ValueUpdated += valueUpdated;
        }

        /// <summary>
        /// Gets values of single element in the array
        /// </summary>
        /// <param name="index"> index of the element in the array</param>
        /// <returns></returns>
        public TextValue GetElementValue(uint index)
        {
            // Returns null for an element that has not been read; an index past Size throws
            // IndexOutOfRangeException.
            return _values[index];
        }

        /// <summary>
        /// Gets array values in text format
        /// </summary>
        public TextValue TextValue
        {
            get
            {
                if (!IsValued)
                    throw new InvalidOperationException("Parameter is not valued");
                return new TextValue(_values);
            }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Checks if array is valued
        /// </summary>
        public bool IsValued
        {
            // A single null element makes the whole array unvalued, e.g. Size 4 with 3 read
            // elements is false.
            get { return !Array.Exists(_values, element => null == element); }
        }
        
        /// <summary>
        /// Resets the state of the array
        /// </summary>
        public void BeUnvalued()
        {
            for (int i = 0; i < _values.Length; i++)
                _values[i] = null;
            // Any read that is running is aborted, so a late reply cannot refill the values that
            // were just cleared.
            AbortReadRequest();
        }

        /// <summary>
        /// Aborts read request.
        /// </summary>
        public void AbortReadRequest()
        {
            if (_readRequest != null && _session != null && _session.IsConnected)
            {
                _session.Connection.AbortMessageExchange(_readRequest);
            }
            _readRequest = null;
        }

        /// <summary>
        /// Aborts write request.
        /// </summary>
        public void AbortWriteRequest()
        {
            if (_writeOperation != null)
            {
                _writeOperation.Abort();
                _writeOperation = null;
            }
        }

        /// <summary>
        /// Checks if array cache value is updating.
        /// </summary>
        public bool IsWriting
        {
            get { return _writeOperation != null; }
        }

        /// <summary>
        /// Writes new array values.
        /// </summary>
        /// <param name="beginIndex"> Index at which the operation should start writing.</param>
        /// <param name="newValues">New values for the array.</param>
        /// <param name="writeFinished"></param>
        /// <param name="priority">Operation priority.</param>
        /// <param name="writeLock">Write Lock.</param>
        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // When disconnected nothing is written and writeFinished is never called.
            if (!_session.IsConnected)
                return;
            AbortWriteRequest();
            // The handler is stored after the operation is created, so if WriteArrayOperation
            // finishes synchronously inside its constructor, the old handler would be the one
            // notified.
            _writeOperation = new WriteArrayOperation(_session, _descriptor.CommunicationProperties.ServlinkHandle.Value, GetNumericDescriptor(), beginIndex, newValues,
                priority, WriteOperationFinished);
            _writeFinished = writeFinished;
        }

        /// <summary>
        /// Writes new array values.
        /// </summary>
        /// <param name="beginIndex"> Index at which the operation should start writing.</param>
        /// <param name="newValues">New values for the array.</param>
        /// <param name="writeFinished"></param>
        /// <param name="priority">Operation priority.</param>
        /// <param name="writeLock">Write Lock.</param>
        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            // The second portion is a plain write for arrays; writeLock is not passed on.
            WriteValues(beginIndex, newValues, writeFinished, priority);
        }

        /// <summary>
        /// Write operation completion callback.
        /// </summary>
        /// <param name="succeeded">Indicates if operation succeeded.</param>
        /// <param name="beginIndex">Index at which the operation started writing.</param>
        /// <param name="values">written values.</param>
        private void WriteOperationFinished(bool succeeded, uint beginIndex, TextValue[] values)
        {
            // Cleared first so IsWriting is false by the time the handlers run.
            _writeOperation = null;
            if (succeeded)
            {
                // Only the written range is updated, e.g. begin 2 with 3 values overwrites slots
                // 2..4.
                SetValues((int)beginIndex, values);
                if (Changed != null)
                    Changed();
                IndicateValueUpdated();
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(_descriptor.Name + @" WriteValues failed.", "Servlink");
                // After a failed write, the array is read back from the device to resync the
                // cache.
                UpdateValue();
            }

            // Notify callback, if any
            if (null != _writeFinished)
            {
                // The handler is cleared before it is invoked, so it fires only once, even if the
                // callback starts a new write.
                WriteFinishedDelegate writeFinished = _writeFinished;
                _writeFinished = null;

                writeFinished(succeeded);
            }
        }

        /// <summary> Associates a canned text value with each array index.</summary>
        /// <param name="beginIndex">The first index to receive a text value.</param>
        /// <param name="deviceValues">The successively indexed array of text values.</param>
        /// <remarks>TextValue is a convenience format.  This function is the closest thing in this
        /// class to converting a native value into a TextValue.  This is the only function that
        /// needs to understand the type of the array and the format of its values.</remarks>
        private void SetValues(int beginIndex, TextValue[] deviceValues)
        {
            // Throws if beginIndex plus the count runs past Size.
            Array.Copy(deviceValues, 0, _values, beginIndex, deviceValues.Length);
        }

        /// <summary>
        /// Starts a ReadArray request
        /// </summary>
        /// <param name="beginIndex"></param>
        private void ReadArrayValues(int beginIndex)
        {
            if (_session.Connection == null)
                return;
            // Asks for everything from beginIndex to the end; the device may return fewer, and
            // OnReadArrayReply continues from there.
            _readRequest = new ReadArray(_descriptor.CommunicationProperties.ServlinkHandle.Value, GetNumericDescriptor(),
                                         beginIndex, Size-beginIndex, OnReadArrayReply);
            _session.Connection.Send(_readRequest, _currentPriority);
        }

        /// <summary>
        /// Parameter read operation completion callback.
        /// </summary>
        /// <param name="request">Completed request object</param>
        private void OnReadArrayReply(Request.Request request)
        {
            // Reads _readRequest rather than the request argument, so the reply must belong to the
            // request still stored there.
            if (_readRequest.DidSucceed)
            {
                SetValues(_readRequest.BeginIndex, _readRequest.Values);
                // Chained reads: with Size 10 and a first reply of 4 values, the next read starts
                // at index 4 and asks for 6.
                var nextIndex = _readRequest.BeginIndex + _readRequest.Values.Length;
            
                // A reply of zero values with nextIndex below Size would request the same range
                // again, with no limit.
                if (nextIndex < Size)
                {
                    ReadArrayValues(nextIndex);
                    return;
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(_descriptor.Name + @" ReadArray failed. Result code: " + request.ResultCode, "Servlink");
                // On failure all values are cleared, so a partial read never leaves the array
                // looking valued.
                BeUnvalued();
            }
            _readRequest = null;
            IndicateValueUpdated();
        }
        
        /// <summary>
        /// Gets array size
        /// </summary>
        private int Size
        {
            get { return ((IArrayDescriptor)_descriptor.DataTypeDescriptor).Size; }
        }

        /// <summary>
        /// Gets/sets document session
        /// </summary>
        public Obtanix.DataAccess.ISession Session
        {
            get { return _session; }
            set
            {
                _session = value as ISession;
                // Any read started on the previous session is aborted when the session changes.
                AbortReadRequest();
            }
        }

        /// <summary>
        /// Defines whether the session has read access to this parameter.
        /// </summary>
        public bool IsReadRestricted
        {
            get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
        }

        /// <summary>
        /// Defines whether the session has write access to this parameter.
        /// </summary>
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

        /// <summary>
        /// Parameter value has changed.
        /// The PV object is asking that any interested UpdateValueQuery object know about the update.
        /// </summary>
        public event Action Changed;


        /// <summary>
        /// Parameter value has been read and is guaranteed newer then the last request by describing client.
        /// </summary>
        private void IndicateValueUpdated()
        {
            if (ValueUpdated != null)
                ValueUpdated(this);
        }

        /// <summary>
        /// Gets whether the parameter's value is being read.  Returns false when the parameter is
        /// not bound to a device.
        /// </summary>
        bool IsUpdating { get { return _readRequest != null; } }

        /// <summary>
        /// Starts read operation with default update priority.
        /// </summary>
        public void UpdateValue()
        {
            // 250 is the default priority; lower numbers take precedence over higher ones.
            UpdateValue(DataAccess.UpdateGroup.DefaultPriority);
        }

        /// <summary>
        /// Starts read operation with the specified priority.
        /// </summary>
        /// <param name="priority">Operation priority.</param>
        public void UpdateValue(int priority)
        {
            // A running read with equal or higher-precedence priority is left alone; only a lower
            // number pre-empts it.
            if (IsUpdating && (priority >= _currentPriority)) return; // Don't abort or change priority.
            if (_readRequest != null && (priority < _currentPriority))
            {
                AbortReadRequest();
            }
            _currentPriority = priority;
            // Always restarts from index 0, so the array is refreshed in full.
            ReadArrayValues(0);
        }

        /// <summary>
        /// Converts array data type descriptor to the numeric one
        /// </summary>
        /// <returns> Numeric descriptor</returns>
        INumericDescriptor GetNumericDescriptor()
        {
            // Array reads and writes take a numeric element descriptor; any other element type
            // throws here.
            if (!(((IArrayDescriptor)_descriptor.DataTypeDescriptor).DeviceDataType is INumericDescriptor))
                throw new InvalidOperationException(string.Format("Parameter {0} does not support numeric operations.", _descriptor.Name));
            return (INumericDescriptor)((IArrayDescriptor)_descriptor.DataTypeDescriptor).DeviceDataType;
        }

        /// <summary>
        /// Currently running read request
        /// </summary>
        private ReadArray _readRequest;

        /// <summary>
        /// Current write operation, null if there is none.
        /// </summary>
        private WriteArrayOperation _writeOperation;

        /// <summary>
        /// Function to call back when a write operation completes.  Call only once per write.
        /// </summary>
        private WriteFinishedDelegate _writeFinished;
        private readonly ParameterDescriptor _descriptor;
        private ISession _session;
        private TextValue[] _values;
        /// <summary>
        /// int.MaxValue means no read is running, so any first request takes precedence.
        /// </summary>
        private int _currentPriority = int.MaxValue;
    }
}
