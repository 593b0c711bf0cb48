/*
 * Caches one structured value read from a device handle, and writes new values to that handle
 * through the session's connection. A read is sent with a priority. A later request with a lower
 * number replaces a pending read, and one with an equal or higher number is dropped. Only one
 * write may be pending at a time. When its reply arrives, the write callback runs once and then
 * ValueUpdated is raised. Changing or reconnecting the session clears the cached value and the
 * request references.
 */
using System;
using System.Diagnostics;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Servlink.Parameter
{
  internal class LogicManagerParameterValueCache : ILogicManagerParameterValueCache
  {
    #region Private fields
    private readonly LogicManagerDescriptor _descriptor;

    private ISession _session;

    /// <summary>
    /// Null until a read or write succeeds, and cleared again on read failure, on BeUnvalued and on
    /// session change or reconnect.
    /// </summary>
    private LogicManagerValue _value;

    private ReadValue _readRequest;
    private WriteValue _writeRequest;
    private WriteFinishedDelegate _writeFinished;
    /// <summary>
    /// Priority of the pending read, where lower numbers win; it is compared only while a read is
    /// pending.
    /// </summary>
    private int _currentPriority = int.MaxValue;
    #endregion Private fields

    public event Action<IUpdateValue> ValueUpdated;

    /// <summary>
    /// Adds the handler without calling it.
    /// </summary>
    public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
    {
      ValueUpdated += valueUpdated;
    }

    #region Public interface

    public LogicManagerValue Value
    {
      get { return _value; }
    }

    public LogicManagerParameterValueCache(ISession session, LogicManagerDescriptor descriptor )
    {
      _descriptor = descriptor;
      Session = session;
    }

    public DataAccess.ISession Session
    {
      get { return _session; }
      set
      {
        // The old session is detached and its pending requests are aborted before the new session
        // is stored.
        _value = null;

        if (_session != null)
        {
          _session.Reconnecting -= SessionReconnecting;

          AbortReadRequest();

          AbortWriteRequest();
        }

        // The explicit cast throws InvalidCastException for a non-null session of another type.
        _session = (ISession)value;

        if( _session != null )
        {
          _session.Reconnecting += SessionReconnecting;
        }
      }
    }

    public bool IsReadRestricted
    {
      // Requires a session to be set.
      get { return !_session.AuthorizedAt(_descriptor.ReadSecurityLevel); }
    }

    public bool IsWriteRestricted
    {
      get { return !_session.AuthorizedAt(_descriptor.WriteSecurityLevel); }
    }

    /// <summary>
    /// Clears the value and aborts the pending read, but a pending write stays in flight.
    /// </summary>
    public void BeUnvalued()
    {
      _value = null;

      AbortReadRequest();
    }

    public void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority)
    {
      // A second write while one is pending throws before anything is sent.
      if (IsWriting )
      {
        Trace.WriteLine( DateTime.Now + " : " +  "Parameter: " + _descriptor.Name + " already has a write request delegate pending." );
        throw new InvalidOperationException("Parameter: " +_descriptor.Name +" already has a write request delegate pending." );
      }

      if (!LogicManagerValue.IsValid(value, _descriptor))
      {
        Trace.WriteLine("Invalid LogicManagerValue being set on LogicManagerParameter: " + _descriptor.Name.DisplayName);

        throw new ArgumentException("Invalid LogicManager value: " + value.ToString());
      }

      DataStream data = new MemoryDataStream(false, true);
      value.WriteToStream(data);

      // The value is serialized by LogicManagerValue, while the request uses the nine-field layout
      // from CreateStructureDescriptor.
      _writeRequest = new WriteValue(_descriptor.CommunicationProperties.ServlinkHandle.Value, data, CreateStructureDescriptor(), WriteReplyReceived);

      _session.Connection.Send(_writeRequest, priority);

      _writeFinished = writeFinished;
    }

    public bool WriteAllowed
    {
      // Checks only for a session and a connection, not whether a write is already pending.
      get { return _session != null && _session.Connection != null; }
    }

    public bool IsWriting
    {
      get { return _writeRequest != null; }
    }

    public void AbortReadRequest()
    {
      AbortOperation( _readRequest );

      _readRequest = null;
    }

    public void AbortWriteRequest()
    {
      AbortOperation( _writeRequest );
      
      _writeRequest = null;
    }

    public bool HasChanges { get; private set; }

    public void ClearChanges()
    {}

    public event Action Changed;

    public void UpdateValue()
    {
      UpdateValue(DataAccess.UpdateGroup.DefaultPriority);
    }

    public void UpdateValue(int priority)
    {
      // If we're already updating and our new priority isn't better than the old, get out of here.

      if( (IsUpdating ) && ( priority >= _currentPriority ) )
      {
        return;
      }

      // While disconnected nothing is sent and any pending state is left as it is.
      if (!_session.IsConnected)
      {
        return;
      }

      // If we're updating, but our new priority is better than the old priority, abort the pending request.

      if( IsUpdating && ( priority < _currentPriority ) )
      {
        AbortReadRequest();
      }

      // Begin an update and record the new priority

      _currentPriority = priority;

      // The read uses LogicManagerValue.BuildStructureDescriptor for decoding, not the layout
      // built for writes.
      _readRequest = new ReadValue( _descriptor.CommunicationProperties.ServlinkHandle.Value, LogicManagerValue.BuildStructureDescriptor(), ReadValueFinished );

      _session.Connection.Send( _readRequest, _currentPriority );
    }

    /// <summary>
    /// Always reports a reply size of 0.
    /// </summary>
    public int GetReplySize { get { return 0; } }

    public DateTime ValueUpdatedTime { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

    #endregion Public interface

    #region Private interface

    private bool IsUpdating
    {
      get { return _readRequest != null; }
    }

    private void ReadValueFinished(Request.Request request)
    {
      // ValueUpdated is raised on success and on failure; after a failure listeners see a null
      // Value.
      if (request.DidSucceed)
      {
        _value = new LogicManagerValue(_readRequest.Value, _descriptor);
      }
      else
      {
        Trace.WriteLine(_descriptor.Name + " ReadValue failed. Result code: " + request.ResultCode, "Servlink");

        BeUnvalued();
      }

      _readRequest = null;

      IndicateValueUpdated();
    }

    private void WriteReplyReceived( Request.Request request)
    {
      // Replies to a write request that has since been replaced or dropped are ignored.
      if (request != _writeRequest)
      {
        return;
      }

      if (request.DidSucceed)
      {
        // The cached value is built from the write request's own Value once the device accepts it,
        // and Changed is raised.
        _value = new LogicManagerValue(_writeRequest.Value, _descriptor);
        
        if (Changed != null)
        {
          Changed();
        }
      }

      else
      {
        Trace.WriteLine(_descriptor.Name + " WriteValue failed. Result code: " + request.ResultCode, "Servlink");
      }

      // Cleared before the callback runs, so the callback sees IsWriting as false and may start
      // another write.
      _writeRequest = null;

      IndicateWriteFinished( request.DidSucceed );

      IndicateValueUpdated();
    }

    private void AbortOperation( IMessageExchange operation )
    {
      // The abort message is sent only while connected; the callers clear their references in
      // every case.
      if( operation != null && _session != null && _session.IsConnected )
      {
        _session.Connection.AbortMessageExchange( operation );
      }
    }

    private void IndicateValueUpdated()
    {
      if (ValueUpdated != null)
      {
        ValueUpdated(this);
      }
    }

    private void IndicateWriteFinished(bool succeeded)
    {
      if (_writeFinished != null)
      {
        _writeFinished(succeeded);

        // The callback is cleared after it runs, so each write reports at most once.
        _writeFinished = null;
      }
    }

    private StructureDescriptor CreateStructureDescriptor()
    {
      // The widths are the bit counts passed to IntegerDescriptor: nine unsigned fields of 16,
      // 16, 8, 8, 8, 8, 16, 16 and 16 bits, in this order.
      IntegerDescriptor unsigned16 = new IntegerDescriptor(16, false);
      IntegerDescriptor unsigned8 = new IntegerDescriptor(8, false);

      return new StructureDescriptor(new IDataTypeDescriptor[] { unsigned16, unsigned16, unsigned8, unsigned8, unsigned8, unsigned8, unsigned16, unsigned16, unsigned16 });
    }

    /// <summary>
    /// The references are dropped without sending aborts, so a pending write's callback is
    /// discarded and never called for that write.
    /// </summary>
    private void SessionReconnecting(DataAccess.ISession session)
    {
      _value = null;

      _readRequest = null;
      _writeRequest = null;

      _writeFinished = null;
    }
    #endregion Private interface

  }
}
