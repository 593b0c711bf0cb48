/*
 * Reads a device's event list over CANopen SDO and sends commands to it. A read first uploads the
 * state object, which holds a count, and uploads the full event array only on the first read or
 * when the count has changed. The array bytes are then cut into records, each holding one value
 * per non-constant attribute. A command either goes straight to the command object or, when the
 * descriptor supports selection, first writes the event ID to a selector object and is sent only
 * after that write succeeds. After a command completes, the value is read again.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.CanOpen
{
    internal class EventStatusParameter : DataAccess.EventStatusParameter
    {
        /// <summary>
        /// Count from the last state read; the next poll compares against it to decide whether the
        /// array must be fetched again.
        /// </summary>
        private int _arrayState;
        private SdoUpload _readOperation;
        /// <summary>
        /// Holds the command between the selector write and its completion callback.
        /// </summary>
        private EventStatusDescriptor.CommandDescriptor _executingCommand;

        public EventStatusParameter(Session session, EventStatusDescriptor descriptor) : base(session, descriptor)
        {
        }

        private Connection Connection { get { return ((Session)Session).Connection; } }

        /// <summary>
        /// Without selection support, only commands for all events are allowed; anything else
        /// throws InvalidOperationException. With selection support, eventId is first written as a
        /// 32-bit integer to the selector object.
        /// </summary>
        protected override void Command(EventStatusDescriptor.CommandDescriptor command, int eventId)
        {
            if (!Descriptor.IsSelectionSupported)
            {
                if (!command.IsCommandAll) throw new System.InvalidOperationException("Command with selected events not supported");
                BeginCommand(command);
                return;
            }
            var stream = new MemoryDataStream();
            stream.WriteInt32(eventId);
            _executingCommand = command;
            Connection.Send(new SdoDownload(Descriptor.SelectorCommunicationProperties.CANopenMultiplexor.Value, WriteSelectorFinished, stream));
        }

        protected override bool IsUpdating { get { return _readOperation != null; } }

        /// <summary>
        /// The field is cleared even when the session is disconnected and no abort is sent.
        /// </summary>
        protected override void AbortReadRequest()
        {
            if (Session != null && Session.IsConnected)
            {
                Connection.Abort(_readOperation);
            }
            _readOperation = null;
        }

        /// <summary>
        /// An aborted or failed selector write ends the command without sending it.
        /// </summary>
        private void WriteSelectorFinished(IMessageExchange sender, DataStream valueWritten)
        {
            if (sender.Aborted)
            {
                return;
            }
            if (!sender.DidSucceed)
            {
                Trace.WriteLine(GetType().Name + " Command selector write failed.");
                return;
            }
            BeginCommand(_executingCommand);
        }

        protected override void BeginCommand(EventStatusDescriptor.CommandDescriptor command)
        {
            DataStream stream = new MemoryDataStream();
            command.DataTypeDescriptor.WriteValueToStream(command.InvokeValue, stream);
            Connection.Send(new SdoDownload(Descriptor.CommandCommunicationProperties.CANopenMultiplexor.Value, CommandFinished, stream));
        }

        /// <summary>
        /// A failure is only logged. The value is read again whether or not the command succeeded,
        /// but not after an abort.
        /// </summary>
        private void CommandFinished(IMessageExchange sender, DataStream valueWritten)
        {
            if (sender.Aborted)
            {
                return;
            }
            if (!sender.DidSucceed)
            {
                Trace.WriteLine(GetType().Name + " Command failed.");
            }
            UpdateValue();
        }

        protected override void BeginReadEventsState()
        {
            _readOperation = new SdoUpload(Descriptor.StateCommunicationProperties.CANopenMultiplexor.Value, EventsStateUpdated);
            Connection.Send(_readOperation);
        }

        /// <summary>
        /// Example: last count 3, new count 3 and not the initial read gives SignalUpdated(false)
        /// with no array read. A new count of 4 is stored and the array is uploaded.
        /// </summary>
        private void EventsStateUpdated(IMessageExchange readOperation, DataStream dataStream)
        {
            if (!FinishReadCommon(readOperation))
            {
                return;
            }
            var count = dataStream.ReadInt32();
            if (IsInitialRead || count != _arrayState)
            {
                _arrayState = count;
                BeginReadEvents();
            }
            else
            {
                SignalUpdated(false);
            }
        }

        private void BeginReadEvents()
        {
            _readOperation = new SdoUpload(Descriptor.CommunicationProperties.CANopenMultiplexor.Value, EventsUpdated);
            Connection.Send(_readOperation);
        }

        /// <summary>
        /// Always clears the tracked read first. Returns false when the read was aborted, nobody
        /// listens for status changes, or the transfer failed.
        /// </summary>
        private bool FinishReadCommon(IMessageExchange readOperation)
        {
            _readOperation = null;
            if (readOperation.Aborted || !HasStatusChangedListeners)
            {
                return false;
            }
            if (!readOperation.DidSucceed)
            {
                Trace.WriteLine(GetType() + " failed to read array state or array.");
                return false;
            }
            return true;
        }

        private void EventsUpdated(IMessageExchange readOperation, DataStream dataStream)
        {
            if (!FinishReadCommon(readOperation))
            {
                // The count is already taken, so the next poll reads the array again.
                IsInitialRead = true;
                return;
            }
            IsInitialRead = false;
            CreateEventRecords(dataStream);
            SignalUpdated(true);
        }

        /// <summary>
        /// Values is emptied before parsing, and records are read until the stream is exhausted. On
        /// a parse error, the records already read are kept and the rest are dropped.
        /// </summary>
        private void CreateEventRecords(DataStream dataStream)
        {
            Values.Clear();
            try
            {
                while (dataStream.Position < dataStream.Length)
                {
                    Values.Add(new EventRecord(Descriptor, dataStream));
                }
            }
            catch (System.Exception)
            {
                Trace.WriteLine("Invalid event data for " + Descriptor.Name);
            }
        }

        /// <summary>
        /// Constant attributes take no bytes from the stream. Example: attributes [code, constant,
        /// time] read two values, code and then time, in descriptor order.
        /// </summary>
        private class EventRecord : DataAccess.IStructure
        {
            private readonly  Sid.TextValue[] _value;
            public EventRecord(EventStatusDescriptor descriptor, DataStream dataStream)
            {
                var result = new List<Sid.TextValue>();
                foreach (EventStatusDescriptor.AttributeDescriptor attribute in descriptor.Attributes)
                {
                    if (attribute.IsConstant)
                    {
                        continue;
                    }
                    result.Add(attribute.DataTypeDescriptor.ReadValueFromStream(dataStream));
                }
                _value = result.ToArray();
            }
            public Sid.TextValue[] Value
            {
                get
                {
                    return _value;
                }
            }
        }
    }
}
