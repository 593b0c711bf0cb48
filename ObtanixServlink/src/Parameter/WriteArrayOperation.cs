/*
 * Writes a run of array values in consecutive WriteArray requests, starting as soon as it is
 * constructed. Each request carries as many values as fit the connection's request byte limit,
 * counting four bytes per value. Each successful reply appends its values to the written list and
 * moves the index on until all values are sent. The finished delegate is called once, with the
 * start position and the values written so far, either on the first failed reply or after the last
 * chunk succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    [Serializable]
    internal sealed class WriteArrayOperation
    {
        public delegate void FinishedDelegate(bool didSucceed, uint beginIndex, TextValue[] values);

        private const int BYTE_COUNT_PER_VALUE = 4;

        private readonly ISession _session;
        private readonly uint _handle;
        private readonly IDataTypeDescriptor _descriptor;

        /// <summary>
        /// Offset in _values of the next chunk to send. It is added to _beginIndex to give that
        /// chunk's array position.
        /// </summary>
        private uint _currentIndex = 0;
        private readonly uint _beginIndex;
        private readonly TextValue[] _values;
        private readonly FinishedDelegate _finished;

        private WriteArray _writeRequest;
        private readonly int _priority;

        private List<TextValue> _valuesWritten = new List<TextValue>();

        public WriteArrayOperation(ISession session, uint handle, IDataTypeDescriptor descriptor,
                                   uint position, TextValue[] values, int priority, FinishedDelegate finished)
        {
            _session = session;
            _handle = handle;
            _descriptor = descriptor;
            _beginIndex = position;
            _values = values;
            _priority = priority;
            _finished = finished;
            WriteSubArray();
        }

        public void Abort()
        {
            if (_writeRequest != null && _session != null && _session.IsConnected)
            {
                _session.Connection.AbortMessageExchange(_writeRequest);
            }
            // Clearing the request makes any later reply for it fail the identity check in
            // ReplyReceived, so finished is not called after an abort.
            _writeRequest = null;
        }

        private void WriteSubArray()
        {
            // For example, if the value area allows 200 bytes, 50 values fit. Writing 120 values
            // then takes chunks of 50, 50 and 20 at positions begin, begin+50 and begin+100.
            int numberOfValuesLimit = WriteArray.ValuesByteCountLimit(_session.Connection.RequestByteCountLimit) /
                                      BYTE_COUNT_PER_VALUE;
            TextValue[] valuesToSend = new TextValue[Math.Min(_values.Length - _currentIndex,
                                                              numberOfValuesLimit)];
            Array.Copy(_values, _currentIndex, valuesToSend, 0, valuesToSend.Length);
            _writeRequest = new WriteArray(_handle, _descriptor, _beginIndex + _currentIndex,
                                           valuesToSend,
                                           ReplyReceived);
            _session.Connection.Send(_writeRequest, _priority);
        }

        private void ReplyReceived(Request.Request request)
        {
            // Replies to any request other than the current one, including one cleared by Abort,
            // are ignored.
            if (request != _writeRequest)
            {
                return;
            }
            if (!_writeRequest.DidSucceed)
            {
                // On failure only the values from earlier successful chunks are reported, and no
                // further chunks are sent.
                _finished(false, _beginIndex, _valuesWritten.ToArray());
            }
            else
            {
                for (uint index = 0; index < _writeRequest.Values.Length; index++)
                {
                    _valuesWritten.Add(_writeRequest.Values[index]);
                }
                _currentIndex = (uint)(_currentIndex + _writeRequest.Values.Length);
                if (_currentIndex >= _values.Length)
                {
                    _finished(true, _beginIndex, _valuesWritten.ToArray());
                }
                else
                {
                    WriteSubArray();
                }
            }
        }
    }
}
