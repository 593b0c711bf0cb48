/*
 * Wraps one CAN channel as a J1939 session and decodes received frames into a message collection
 * loaded from a DBC file. Connect starts ProcessData on a long-running task and waits on
 * mWaitEvent until the channel opens or fails. The reader then routes each frame to its
 * J1939Message, adding unknown identifiers through the dispatcher. When an Address is set, the
 * network manager (address claiming) and the request manager open their own connections on the
 * same channel after the reader is online. Disconnect and timeouts stop the reader through
 * mRequestCancel.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ObdaFen.Core.CAN;
using ObdaFen.Protocols.J1939;
using ObdaFen.Common.Interfaces;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObdaFen.Core.J1939
{
  public class J1939Handler : INotifyPropertyChanged
  {
    #region Members
    private CANConnection        mCANConnection;
    /// <summary>
    /// Set by ProcessData once its open attempt has ended, whether it succeeded or failed, and
    /// again when the reader exits; Connect blocks on it.
    /// </summary>
    private ManualResetEventSlim mWaitEvent;
    private J1939MessageCollection     mMessages;

    private J1939NetworkManager  mNetworkManager;
    private J1939RequestManager  mRequestManager;

    private bool                 mIsOnline;
    /// <summary>
    /// Stop flag polled by the reader loop; while it is set, Connect refuses to start a new reader.
    /// </summary>
    private bool                 mRequestCancel;
    /// <summary>
    /// Serializes Connect's timeout decision with ProcessData's switch to online, so a late open
    /// cannot go online after Connect has given up.
    /// </summary>
    private readonly object      mConnectLock = new object();
    private Dispatcher           mDispatcher;

    private String               mChannelName;

    private int                  mBaudRate;

    private bool                 mNoInitAccess;
    private J1939Address         mAddress;
    #endregion

    #region Events
    public event EventHandler<EventArgs> AddressClaimLost
    {
      add   { mNetworkManager.AddressClaimLost += value; }
      remove{ mNetworkManager.AddressClaimLost -= value; }
    }
    #endregion

    #region Properties
    public J1939MessageCollection Messages
    {
      get { return mMessages; }
    }

    public int MessageCount
    {
      // Enumerates the whole collection on every read.
      get { return mMessages.AllMessages.Count(); }
    }

    public Boolean IsOnline
    {
      get { return mIsOnline; }
    }

    public IEnumerable<CANChannel> Channels
    {
      get { return mCANConnection.Channels; }
    }

    public IEnumerable<J1939Address> ClaimedAddressTable
    {
      get { return mNetworkManager.ClaimedAddresses; }
    }

    public int MaxQueueDepth
    {
      get { return mCANConnection.MaxQueueDepth;}
      set { mCANConnection.MaxQueueDepth = value;}
    }
    public int PeakQueueDepth
    {
      get { return mCANConnection.PeakQueueDepth;}
    }
    public int QueueDepth
    {
      get { return mCANConnection.Count;}
    }
    public bool IsSuspended
    {
      get { return mCANConnection.IsSuspended;}
    }
    public J1939Address Address
    {
      get {return mAddress;}
      // A null address sends requests from source address 254, the value the network manager names
      // NULL_ADDRESS.
      set
      {
        mAddress = value;
        if(mAddress != null)
        {
          mRequestManager.SourceAddress = mAddress.SourceAddress;
        }
        else mRequestManager.SourceAddress = 254;
        UpdateProperty("Address");
      }
    }
    #endregion

    #region Constructor
    public J1939Handler(Dispatcher dispatcher)
    {
      mDispatcher     = dispatcher;
      mMessages       = new J1939MessageCollection();

      mCANConnection  = new CANConnection();
      // Frames are read directly with ReadWait in ProcessData.
      mCANConnection.EnableReceiveQueue = false;
      mWaitEvent      = new ManualResetEventSlim();

      mNetworkManager = new J1939NetworkManager();
      mRequestManager = new J1939RequestManager();
      // Both paths share the collection's request items, and reassembled multipacket messages come
      // back through OnMultipacketMessageAvailable.
      mRequestManager.RequestMessageItems = mMessages.RequestMessageItems;
      mRequestManager.MultipacketMessageAvailable += OnMultipacketMessageAvailable;
    }
    #endregion

    #region Methods
    public void Reinitialize()
    {
      mCANConnection.Reinitialize();
    }
    public Boolean Load(String dbcFileName, out String error, ILogger logger = null)
    {
      try
      {
        mMessages.Load(dbcFileName, logger);
        error = null;
        return true;
      }
      catch(Exception ex)
      {
        error = ex.Message;
        return false;
      }

    }
    public Boolean Connect(String channelName, int baudRate, bool noInitAccess, int timeout = 1000)
    {
      // Also returns false while an earlier reader is still winding down after a cancel.
      if(mIsOnline == false && mRequestCancel == false)
      {
        mChannelName  = channelName;
        mBaudRate     = baudRate;
        mNoInitAccess = noInitAccess;
        mWaitEvent.Reset();
        Task.Factory.StartNew(ProcessData, TaskCreationOptions.LongRunning);
        // On timeout, the reader is not stopped directly; setting mRequestCancel makes it return
        // at its lock check if its open finishes later, and its finally block then closes the
        // channel.
        if(mWaitEvent.Wait(timeout) == false)
        {
          lock(mConnectLock)
          {
            // The open is still in progress; the reader stops as soon as it is opened.
            if(mWaitEvent.IsSet == false) mRequestCancel = true;
          }
        }
        // Returns true whenever the channel is online, even if no Address is set, in which case no
        // address is claimed.
        if(mIsOnline == true)
        {
          if(Address != null)
          {
            mNetworkManager.GoOnBus(mChannelName, baudRate);
            mNetworkManager.ClaimAddress(Address);
            mRequestManager.GoOnBus(mChannelName, mBaudRate);
          }
          return true;
        }
      }
      return false;
    }
    public void Disconnect()
    {
      // Only stops a reader that reached the online state; the close below makes its pending
      // ReadWait fail.
      mRequestCancel = mIsOnline;
      if(mCANConnection.IsConnected == true)
      {
        mCANConnection.CloseConnection();
        mNetworkManager.GoOffBus();
        mRequestManager.GoOffBus();
      }
    }
    public bool Send(int identifier, byte[] payload, int dlc, bool extended = true)
    {
      return mCANConnection.Send(identifier, extended, payload, dlc);
    }
    public void LoadAsync(String dbcFileName, Action onComplete, ILogger logger = null)
    {
      mMessages.LoadAsync(dbcFileName, onComplete, logger);
    }
    public void ClearBusStatistics()
    {
      mCANConnection.ClearBusStatistics();
    }
    public void UpdateStatistics(ref CANBusStatistics statistics)
    {
      mCANConnection.UpdateStatistics(ref statistics);
    }
    public void FlushDriverRxQueue()
    {
      mCANConnection.FlushDriverRxQueue();
    }
    public void SetChannelMask(int mask, int code, bool extended)
    {
      mCANConnection.SetChannelMask(mask, code, extended);
    }
    public bool ResetBus()
    {
      bool status =  mCANConnection.ResetBus();
      // A manager that is not connected counts as success. For example, if the CAN reset succeeds,
      // the network manager is offline, and the request manager's reset fails, the result is
      // false.
      status &= !mNetworkManager.IsConnected || mNetworkManager.ResetBus(); 
      status &= !mRequestManager.IsConnected || mRequestManager.ResetBus(); 
      return status; 
    }
    /// <summary>
    /// The returned handle comes from the CAN connection, so whatever Dispose does there applies.
    /// </summary>
    public IDisposable Suspend()
    {
      return mCANConnection.Suspend();
    }
    public String GetCardSerialNumber()
    {
      return mCANConnection.GetCardSerialNumber();
    }
    public String GetChannelDriverFileVersion()
    {
      return mCANConnection.GetChannelDriverFileVersion();
    }
    public String GetChannelPhysicalPosition()
    {
      return mCANConnection.GetChannelPhysicalPosition();
    }
    public String GetFirmwareRevisionNumber()
    {
      return mCANConnection.GetFirmwareRevisionNumber();
    }
    public String GetHardwareRevisionNumber()
    {
      return mCANConnection.GetHardwareRevisionNumber();
    }

    #endregion

    #region Message Processing
    private void ProcessData()
    {
      try
      {
        // Local to one reader run, so identifiers rejected here are tried again after a reconnect.
        HashSet<int> badMessages = new HashSet<int>();
        CANChannel channel = mCANConnection.Channels.FirstOrDefault(chan => chan.Name == mChannelName);
        
        // On failure, the event is set with mIsOnline still false, so Connect returns false
        // without waiting for its full timeout.
        if(channel == null || mCANConnection.OpenChannel(channel, mBaudRate, mNoInitAccess) == false 
                           || mCANConnection.GoOnBus() == false)
        {
          mWaitEvent.Set();
          return;
        }
        lock(mConnectLock)
        {
          // Connect timed out before the open finished; returning here runs the finally block,
          // which closes the channel and clears the flag.
          if(mRequestCancel == true) return;
          mIsOnline = true;
          mRequestCancel = false;
          mWaitEvent.Set();
        }

        while(mRequestCancel == false)
        {
          CANMessage message;
          // Drains frames until a 500 ms read times out or an error frame arrives, then pauses
          // before checking the stop flag again.
          while(mCANConnection.ReadWait(out message, 500) == true && message.IsErrorFrame == false)
          {
            J1939Message output;
            if(mMessages.GetMessage(message.Identifier, out output) == true)
            {
              output.Enqueue(message.Time, message.Payload);
            }
            else
            {
              //Dont bother trying to add bad tx messages
              if(badMessages.Contains(message.Identifier)) continue;

              // The collection is changed on the dispatcher thread. If the add fails or the
              // identifier still cannot be found, the identifier is recorded so later frames are
              // skipped without calling the dispatcher again.
              if((bool)mDispatcher.Invoke((Func<CANMessage, bool>)(msg => mMessages.Add(msg.Identifier))
                                   ,message) == true  && mMessages.GetMessage(message.Identifier, out output) == true)
                output.Enqueue(message.Time, message.Payload);
              //save bad tx message id's so we dont keep attempting to get Identifier/DBC data for it
              else badMessages.Add(message.Identifier);
            }
          }
          
          Thread.Sleep(500);
        }         
      }
      catch(Exception ex)
      {
        System.Diagnostics.Trace.TraceError(ex.Message);
      }
      finally
      {
        // Runs on every exit, including failed opens and exceptions, so IsOnline is false and any
        // waiter in Connect is released.
        lock(mConnectLock)
        {
          mIsOnline      = false;
          mRequestCancel = false;
          if(mCANConnection.IsConnected == true)
          {
            mCANConnection.CloseConnection();
          }
          mWaitEvent.Set();
        }
      }
    }
    /// <summary>
    /// Called by the request manager with reassembled payloads. The timestamp is divided by 1000
    /// before it is enqueued. Unknown identifiers are added through the dispatcher as in
    /// ProcessData, but rejected ones are not remembered, so each later arrival tries again.
    /// </summary>
    private void OnMultipacketMessageAvailable(CANMessage message)
    {
      J1939Message j1939Message;
      if(mMessages.GetMessage(message.Identifier, out j1939Message) == true)
      {
        j1939Message.Enqueue(message.Time / 1000d, message.Payload);
      }
      else if((bool)mDispatcher.Invoke((Func<CANMessage, bool>)(msg => mMessages.Add(msg.Identifier))
                                      , message) == true  && mMessages.GetMessage(message.Identifier, out j1939Message) == true)
      {
        j1939Message.Enqueue(message.Time / 1000d, message.Payload);
      }
    }

    #endregion

    #region Notification
    public event PropertyChangedEventHandler PropertyChanged;

    private void UpdateProperty( String propertyName)
    {
      if ( PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
  }
}
