/*
 * Reads and commands a device event status list over XCP for the DataAccess base class. A state
 * read fetches an event-state counter and an event count. Only when the state changed, or on the
 * first read, is the event array read and turned into structures in Values. A command goes
 * straight to the command address. When the device supports selection, the event id is first
 * written to a selector address. Only one read and one write are tracked, so each callback chain
 * runs one step at a time.
 */
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    class EventStatusParameter : DataAccess.EventStatusParameter
    {
        /// <summary>
        /// The last state value read; a different value on the next read means the event list must
        /// be fetched again.
        /// </summary>
        int _eventState;
        /// <summary>
        /// The number of events last reported, which sets the length of the event array read.
        /// </summary>
        int _eventCount;
        ReadValue _readOperation;
        WriteValue _writeOperation;
        EventStatusDescriptor.CommandDescriptor _executingCommand;
        IntegerDescriptor _int32Descriptor = new IntegerDescriptor(32, true);
        /// <summary>
        /// The state record layout: a 32-bit signed state value followed by a 16-bit signed event
        /// count.
        /// </summary>
        StructureDescriptor _eventStateStructure = new StructureDescriptor(new IDataTypeDescriptor[2]
                                                                    {
                                                                        new IntegerDescriptor(32, true),
                                                                        new IntegerDescriptor(16, true)
                                                                    });

        public EventStatusParameter(Session session, EventStatusDescriptor descriptor)
            : base(session, descriptor)
        {
        }

        protected override bool IsUpdating
        {
            get { return _readOperation != null; }
        }

        Connection Connection
        {
            get { return ((Session)Session).Connection; }
        }

        protected override void AbortReadRequest()
        {
            AbortOperation(_readOperation);
            _readOperation = null;
        }

        protected override void Command(EventStatusDescriptor.CommandDescriptor command, int eventId)
        {
            if (!Descriptor.IsSelectionSupported)
            {
                // Without selection support only a command for all events can be sent.
                if(!command.IsCommandAll)
                    throw new System.InvalidOperationException("Command with selected events not supported");
                BeginCommand(command);
            }
            else
            {
                _executingCommand = command;
                // The event id is written as a 32-bit signed integer to the selector address; the
                // command itself is sent from WriteSelectorFinished.
                _writeOperation = new WriteValue(this.Descriptor.SelectorCommunicationProperties.XcpAddress.Value, Connection.IsLittleEndian, this.Connection.MaximumBlockSize,
                                                 this.Connection.MinimumBlockSeperationTime,
                                                 new TextValue(eventId.ToString()), _int32Descriptor, WriteSelectorFinished);
                Connection.Execute( _writeOperation);
            }
        }

        void WriteSelectorFinished(XcpOperation writeOperation)
        {
            if (_writeOperation == null)
                return;
            _writeOperation = null;
            // A failed selector write is only traced, and the command is not sent.
            if (!writeOperation.DidSucceed)
                Trace.WriteLine(GetType().Name + " Command selector write failed.", GetType().Assembly.FullName);
            else
                BeginCommand(_executingCommand);
        }

        protected override void BeginCommand(EventStatusDescriptor.CommandDescriptor command)
        {
            _writeOperation = new WriteValue(this.Descriptor.CommandCommunicationProperties.XcpAddress.Value, Connection.IsLittleEndian,
                Connection.MaximumBlockSize, Connection.MinimumBlockSeperationTime, command.InvokeValue,
                command.DataTypeDescriptor,
                this.CommandFinished);
            Connection.Execute( _writeOperation);
        }

        void CommandFinished(XcpOperation writeOperation)
        {
            if (_writeOperation == null)
                return;
            _writeOperation = null;
            Trace.WriteLineIf(!writeOperation.DidSucceed, GetType().Name + " Command failed.", GetType().Assembly.FullName);
            // After the command completes, successful or not, an update is requested so the new
            // event state is read.
            UpdateValue();
        }

        protected override void BeginReadEventsState()
        {
            _readOperation = new ReadValue(Descriptor.StateCommunicationProperties.XcpAddress.Value,
                                            _eventStateStructure, EventsStateUpdated);
            Connection.Execute( _readOperation);
        }

        void EventsStateUpdated(XcpOperation readOperation)
        {
            // A null field means the read was aborted, so the reply is ignored.
            if(_readOperation == null)
                return;
            if(!_readOperation.DidSucceed)
            {
                Trace.WriteLine(GetType() + " failed to read array state.", "XCP");
                _readOperation = null;
            }
            else
            {
                int eventState = _readOperation.Value[0].AsInt();
                // The event list is reloaded only on the first read or when the state value
                // differs. For example, a state that stays at 7 with the same count signals no
                // change and skips the array read.
                if(IsInitialRead || (eventState != _eventState))
                {
                    IsInitialRead = false;
                    _eventState = eventState;
                    _eventCount = _readOperation.Value[1].AsInt();
                    _readOperation = null;
                    Values.Clear();
                    // With a count of zero there is no array to read, so an emptied list is
                    // signalled at once.
                    if(_eventCount > 0)
                    {
                        ReadEvents();
                    }
                    else
                    {
                        SignalUpdated(true);
                    }
                }
                else
                {
                    _readOperation = null;
                    // False tells the base class that nothing changed.
                    SignalUpdated(false);
                }
            }
        }

        void ReadEvents()
        {
            _readOperation = new ReadArray(Descriptor.CommunicationProperties.XcpAddress.Value,
                                            CreateStructureArrayDescriptor(), EventsUpdated);
            Connection.Execute( _readOperation);
        }

        void EventsUpdated(XcpOperation readOperation)
        {
            if(_readOperation == null)
                return;
            // With no status listeners the events read are discarded rather than stored.
            if(!HasStatusChangedListeners)
            {
                Values.Clear();
                _readOperation = null;
                return;
            }

            if(_readOperation.DidSucceed)
            {
                foreach(TextValue read in CreateStructureArrayDescriptor().ExtractValues(_readOperation.Value))
                {
                    Values.Add(new DataAccess.Structure(read.Elements));
                }
                _readOperation = null;
            }
            else
            {
                Trace.WriteLine(GetType() + " " + Descriptor.Name + " ReadArray failed.", "XCP");
                // A failed array read marks the next state read as initial, so it reloads the list
                // even if the state value is unchanged.
                IsInitialRead = true;
                _readOperation = null;
                Values.Clear();
            }

            SignalUpdated(true);
        }

        ArrayDescriptor CreateStructureArrayDescriptor()
        {
            var descriptors = new System.Collections.Generic.List<IDataTypeDescriptor>();
            // Constant attributes are left out of the record, so each device element holds only
            // the non-constant attributes, in declaration order.
            foreach(EventStatusDescriptor.AttributeDescriptor attribute in Descriptor.Attributes)
            {
                if(!attribute.IsConstant)
                    descriptors.Add(attribute.DataTypeDescriptor);
            }
            // The array length is the event count from the latest state read.
            return new ArrayDescriptor(new StructureDescriptor(descriptors.ToArray()), _eventCount, null);
        }

        void AbortOperation(XcpOperation operation)
        {
            if (operation == null)
                return;
            // When not connected nothing is sent; the caller still clears its field, so a late
            // callback is ignored.
            if ((Session != null) && Session.IsConnected)
                Connection.Abort(operation);
        }
    }
}
