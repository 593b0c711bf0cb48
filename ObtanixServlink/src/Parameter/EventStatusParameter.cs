/*
 * Reads a device's event list and sends event commands over the session's connection. An update
 * first reads a 32-bit state value. If this is the initial read or the value has changed, the
 * cached values are cleared and the event array is read in chunks from index 0 until the device
 * rejects the begin index. Otherwise the values are kept and listeners are told nothing changed. A
 * command may first write the event id to a selector handle, and the command itself is sent only
 * after that write succeeds. Each command reply triggers a fresh update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Parameter
{
  internal class EventStatusParameter : DataAccess.EventStatusParameter
  {
    #region Private fields
    /// <summary>
    /// Array index for the next chunk read; reset to 0 when each state read starts and advanced by
    /// the number of elements each chunk returns.
    /// </summary>
    private int _nextReadIndex;
    /// <summary>
    /// State value from the previous read; a different value on the next read forces the event
    /// array to be re-read.
    /// </summary>
    private int _arrayState;

    /// <summary>
    /// The in-flight request, either the state read or the current array chunk read; while it is
    /// non-null IsUpdating is true.
    /// </summary>
    private Request.Request _readRequest;
    /// <summary>
    /// Holds the command between the selector write and its reply, because the reply callback
    /// receives only the request.
    /// </summary>
    private EventStatusDescriptor.CommandDescriptor _executingCommand;
    /// <summary>
    /// Shared signed 32-bit descriptor, used both to read the state value and to write the event id
    /// to the selector.
    /// </summary>
    IntegerDescriptor _int32Descriptor = new IntegerDescriptor(32, true);
    #endregion Private fields

    #region Constructor
    public EventStatusParameter( Session session, EventStatusDescriptor descriptor )
      : base( session, descriptor )
    {}
    #endregion Constructor

    #region Private interface
    protected override bool IsUpdating
    {
      get { return _readRequest != null; }
    }

    private IConnection Connection { get { return ((Session)base.Session).Connection; } }

    protected override void AbortReadRequest()
    {
      // The abort goes to the connection only while connected, but the reference is always cleared
      // so IsUpdating becomes false.
      if( _readRequest != null && Session != null && Session.IsConnected )
      {
        Connection.AbortMessageExchange( _readRequest );
      }

      _readRequest = null;
    }

    protected override void Command( EventStatusDescriptor.CommandDescriptor command, int eventId )
    {
      // Without selection support only commands that apply to all events are allowed, and they are
      // written straight away with no selector step.
      if( !Descriptor.IsSelectionSupported )
      {
        if( !command.IsCommandAll )
        {
          throw new InvalidOperationException( "Command with selected events not supported" );
        }

        BeginCommand( command );

        return;
      }

      DataStream data = new MemoryDataStream(false, true);
      data.WriteInt32( eventId );

      // Kept so that WriteSelectorFinished can send this command once the event id has been
      // written.
      _executingCommand = command;

      WriteValue writeRequest = new WriteValue( Descriptor.SelectorCommunicationProperties.ServlinkHandle.Value,
                                                data, _int32Descriptor, WriteSelectorFinished );

      Connection.Send( writeRequest );
    }

    private void WriteSelectorFinished( Request.Request request )
    {
      // If the selector write fails, the command is never sent and no update follows.
      if( !request.DidSucceed )
      {
        Trace.WriteLine( GetType().Name + " Command selector write failed with result " + request.ResultCode, GetType().Assembly.FullName );
        return;
      }
      
      BeginCommand( _executingCommand );
    }

    protected override void BeginCommand(EventStatusDescriptor.CommandDescriptor command)
    {
      DataStream data = new MemoryDataStream(false, true);
      // The command's invoke value is serialized with the command's own data type descriptor.
      command.DataTypeDescriptor.WriteValueToStream(command.InvokeValue, data);

      WriteValue writeRequest = new WriteValue( Descriptor.CommandCommunicationProperties.ServlinkHandle.Value,
                                                data, command.DataTypeDescriptor, CommandFinished );

      Connection.Send( writeRequest );
    }

    private void CommandFinished(Request.Request request)
    {
      Trace.WriteLineIf(!request.DidSucceed, GetType().Name + " Command failed with result " + request.ResultCode, GetType().Assembly.FullName);
      // Runs on success and on failure, so the event status is refreshed after every command.
      UpdateValue();
    }

    protected override void BeginReadEventsState()
    {
      _nextReadIndex = 0;

      _readRequest = new ReadValue( Descriptor.StateCommunicationProperties.ServlinkHandle.Value,
                                    _int32Descriptor, EventsStateUpdated );

      Connection.Send( _readRequest );
    }

    private void EventsStateUpdated( Request.Request request )
    {
      // Checks the stored _readRequest rather than the request argument.
      if( !_readRequest.DidSucceed )
      {
        Trace.WriteLine( GetType() + " failed to read array state. Result code: " + _readRequest.ResultCode, "Servlink" );
        _readRequest = null;
        return;
      }

      int arrayState = ( (ReadValue)_readRequest ).Value.AsInt();

      // For example, a stored state of 5 and a new value of 6 starts a full re-read from index 0,
      // while a repeated 5 ends the update with SignalUpdated(false).
      if( IsInitialRead || arrayState != _arrayState )
      {
        _arrayState = arrayState;

        Values.Clear();

        BeginReadEvents();
      }
      else
      {
        _readRequest = null;

        SignalUpdated( false );
      }
    }

    private void BeginReadEvents()
    {
      // Requests up to ReadArray.MaxReadCount elements starting at _nextReadIndex, each decoded
      // with the structure built from the non-constant attributes.
      _readRequest = new ReadArray( Descriptor.CommunicationProperties.ServlinkHandle.Value, CreateStructureDescriptor(),
                                    _nextReadIndex, ReadArray.MaxReadCount, EventsUpdated );

      Connection.Send( _readRequest );
    }

    private StructureDescriptor CreateStructureDescriptor()
    {
      // The structure lists the data types of the non-constant attributes, in the order
      // Descriptor.Attributes yields them.
      List<IDataTypeDescriptor> descriptors = new List<IDataTypeDescriptor>();

      foreach( EventStatusDescriptor.AttributeDescriptor attribute in Descriptor.Attributes )
      {
        if( !attribute.IsConstant )
        {
          descriptors.Add( attribute.DataTypeDescriptor );
        }
      }

      return new StructureDescriptor(descriptors.ToArray());
    }

    private void EventsUpdated( Request.Request request )
    {
      // With no listeners left, the read loop stops and the values are dropped without signalling.
      if( !HasStatusChangedListeners )
      {
        Values.Clear();

        AbortReadRequest();

        return;
      }

      else if( _readRequest.DidSucceed )
      {
        ReadArray readArray = (ReadArray)_readRequest;

        foreach( TextValue value in readArray.Values )
        {
          Values.Add( new DataAccess.Structure( value.Elements ) );
        }

        // The loop continues until a read fails. For example, if the first chunk returns 3
        // elements, the next read starts at index 3, and an InvalidBeginIndex reply there ends the
        // loop.
        _nextReadIndex += readArray.Values.Length;

        BeginReadEvents();

        return;
      }
      // We are polling for Events. The device responds with Error Code: 2 if we read from an empty array. We
      // interpret this as no events without logging. The following code says error code 2 means everythings fine.
      else if( _readRequest.ResultCode == (int)ReadArray.Result.InvalidBeginIndex )
      {
        // The array has been read to its end, so the initial read is complete.
        IsInitialRead = false;

        _readRequest = null;
      }
      else
      {
        Trace.WriteLine( GetType() + " " + Descriptor.Name + " ReadArray failed. Result code: " + _readRequest.ResultCode, "Servlink" );

        // Any other failure sets IsInitialRead again, so the next update re-reads the whole array
        // whatever the state value is.
        IsInitialRead = true;

        AbortReadRequest();

        Values.Clear();
      }

      // Both the end-of-array case and the failure case signal a changed update.
      SignalUpdated( true );
    }
    #endregion Private interface
  }
}
