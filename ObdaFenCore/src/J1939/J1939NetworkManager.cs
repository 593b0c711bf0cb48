using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ObdaFen.Core.CAN;
using ObdaFen.Protocols.J1939;

namespace ObdaFen.Core.J1939
{
  //J1939NetworkManager uses the address claim & request messages to send an
  // address claim message and to respond to a request for address claimed message.
  // If the network manager reads an address claim message from another node
  // it stores it and compares it to it's own claimed address.
  // If another node claims our address with a higher priority name, we broadcast
  // a cannot claim address message with our name and give up the address.
  //NOTE: Our network manager does not try to claim another address after losing one.
  class J1939NetworkManager : INotifyPropertyChanged
  {
    #region Memebers
    private const int NULL_ADDRESS = 254;
    private const int GLOBAL_ADDRESS = 255;

    private CANConnection                       mCANConnection;
    private ObservableCollection<J1939Address>  mClaimedAddressesTable;                //the full address claim table
    private J1939Address                        mClaimedAddress;                 //the adress claimed by this node
    private J1939Address                        mPendingAddressToClaim; //the adress that this node is trying to claim
    private J1939Name                           mName; 
    private ManualResetEventSlim                mOpeningConnectionEvent;
    private ManualResetEventSlim                mClosingConnectionEvent;
    private CancellationTokenSource             mCancellationTokenSource;
    private SynchronizationContext              mSyncContext;
    #endregion
    #region Events
    public event EventHandler<EventArgs> AddressClaimLost;
    #endregion

    #region Properties
    public IEnumerable<J1939Address> ClaimedAddresses
    {
      get { return mClaimedAddressesTable;  }
    }

    //the current claimed address
    public J1939Address ClaimedAddress
    {
      get { return mClaimedAddress; }
      private set
      {
        mClaimedAddress = value;
        UpdateProperty("ClaimedAddress");
        UpdateProperty("HasClaimedAddress");
      }
    }
    public bool HasClaimedAddress { get { return mClaimedAddress != null; } }
    public J1939Name Name
    {
      get { return mName; }
      private set 
      {
        mName = value;
        UpdateProperty("Name");
      }

    }
    public bool IsConnected
    {
      get { return mCANConnection.IsConnected; }
    }
    #endregion
    #region Constructor
    public J1939NetworkManager()
    {
      mCANConnection            = new CANConnection();
      mClaimedAddressesTable    = new ObservableCollection<J1939Address>();
      mClaimedAddress           = null;
      mName                     = null;
      mOpeningConnectionEvent   = new ManualResetEventSlim();
      mClosingConnectionEvent   = new ManualResetEventSlim();

    }
    #endregion
    #region Methods
    #region Background Thread
    private void ReceiveListener()
    {
      try
      {
        mClosingConnectionEvent.Reset(); 
        mOpeningConnectionEvent.Set();
        mCANConnection.FlushDriverRxQueue();
        PostRequestForClaimedAddresses();
        Thread.Sleep(1000);
        while (mCancellationTokenSource.IsCancellationRequested == false)
        {

          if(mPendingAddressToClaim !=null)
          {
            //broadcast and claim address
            mCANConnection.Send(0xEEFF00 + mPendingAddressToClaim.SourceAddress, true, mPendingAddressToClaim.Name.GetNameBytes(), 8);
            // Our address is taken as soon as the claim is sent. Contention is only handled later,
            // when a conflicting claim is read.
            AddToClaimedAddressTable(mPendingAddressToClaim);
            ClaimedAddress          = mPendingAddressToClaim;
            mPendingAddressToClaim  = null;
          }
          CANMessage message;
          if (mCANConnection.ReadWait(out message, 1000) == true && message.IsErrorFrame == false)
          {
            J1939Identifier identifier = new J1939Identifier(message.Identifier);
            // Keeps the data-page bit and the PF byte: PGN 0xEE00 gives 0xEE, but 0x1EE00 gives
            // 0x1EE and matches no case.
            switch( (identifier.Pgn & 0x3FF00) >> 8)
            {
              case 0xEE://Address Claimed
                if(message.Dlc == 8)//should always be 8 bytes
                {
                  if(HasClaimedAddress == true)
                  {
                    if(identifier.SourceAddress == ClaimedAddress.SourceAddress)
                    {
                      //someone elese is claiming this address
                      // the higher priority name wins, otherwise re-send our address claim message
                      J1939Address address = new J1939Address(identifier.SourceAddress, new J1939Name(message.Payload));

                      // Equal or lower priority keeps our address and re-sends our claim to the
                      // requester's destination byte.
                      if (address.Name.IsHigherPriorityThan(ClaimedAddress.Name) == true)
                      {
                        //post a cannot claim message
                        PostCannotClaimAddressMessage(ClaimedAddress.Name);
                        
                        //notify listeners that the address was lost
                        if (AddressClaimLost != null)
                          AddressClaimLost(this, EventArgs.Empty);

                        // Our entry stays in the table, so the winner's claim for the same source
                        // address is not added. No new claim is attempted.
                        ClaimedAddress = null;
                      }
                      else
                      {
                        //post our address claim msg
                        PostAddressClaimedMessage(ClaimedAddress, identifier.DestinationAddress);
                      }
                    }
                    else
                    {
                      //we didnt claim it, lets see if anyone else did...
                      AddToClaimedAddressTable(identifier, message.Payload);

                    }
                  }
                  else
                  {
                    //lets see if anyoen elese claimed it...
                    AddToClaimedAddressTable(identifier, message.Payload);

                  }
                }
             
                break;
              case 0xEA: 
                // Only a request for PGN 0xEE00 (bytes 00 EE 00, little-endian) is answered. Other
                // requests are ignored.
                if(message.Dlc == 3 && message.Payload[0] == 0x00 && message.Payload[1] == 0xEE  && message.Payload[2] == 0x00)
                {
                  //if not claimed, simply ignore
                  if(HasClaimedAddress == true)
                  {
                    // A global request, or a requester at the null address (which cannot receive a
                    // directed reply), is answered to global.
                    if(identifier.DestinationAddress == GLOBAL_ADDRESS)
                    {

                      //Someone is asking for global addresses, send ours
                      PostAddressClaimedMessage(ClaimedAddress, GLOBAL_ADDRESS);

                    }
                    else if(identifier.SourceAddress == NULL_ADDRESS && identifier.DestinationAddress == ClaimedAddress.SourceAddress)
                    {
                      //Request for site specific , we only have one address
                      PostAddressClaimedMessage(ClaimedAddress, GLOBAL_ADDRESS);
                    }
                    else if(identifier.DestinationAddress == ClaimedAddress.SourceAddress)
                    {
                      //someone else is askingfor an address claim req
                      PostAddressClaimedMessage(ClaimedAddress, identifier.SourceAddress);
                    }
                  }
                }
                break;


            }
          }
        }

      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.TraceError(ex.Message);
        // Reception has ended, so the channel goes off bus and IsConnected says so.
        if (mCANConnection.IsConnected == true)
          mCANConnection.CloseConnection();
      }
      finally
      {
        mClosingConnectionEvent.Set();
        mOpeningConnectionEvent.Reset();
        mCancellationTokenSource = null;
      }
    }
    private void PostRequestForClaimedAddresses()
    {
      // 0x18EAFFFE is priority 6, PF 0xEA, destination 0xFF and source 0xFE (the null address).
      int pgn                 = 0x18EAFFFE;
      byte[] addressClaimPgn  = new byte[3] {0x00, 0xEE, 0x00};
      mCANConnection.Send(pgn, true, addressClaimPgn, 3);
    }
    private void PostAddressClaimedMessage(J1939Address address, int destinationAddress)
    {
      if(address != null)
        mCANConnection.Send(0x18EE0000 + ((destinationAddress & 0xFF) << 8) + address.SourceAddress, true, address.Name.GetNameBytes(), 8);

    }
    private void PostCannotClaimAddressMessage(J1939Name name)
    {
      if(name != null)
        mCANConnection.Send(0x18EEFFFE , true, name.GetNameBytes(), 8);

    }
    private void AddToClaimedAddressTable(J1939Identifier identifier, byte[] payload)
    {
      // Only addresses 0 to 0xFD are stored, and the first entry per source address wins: a later
      // claim with a different name is not recorded.
      if (identifier.SourceAddress <= 0xFD && !IsAddressClaimed(identifier.SourceAddress))
      {
        // Runs synchronously on the context captured in GoOnBus, since the ObservableCollection is
        // bound on that thread.
        mSyncContext.Send((object x) =>  {mClaimedAddressesTable.Add(new J1939Address(identifier.SourceAddress, new J1939Name(payload))); }, null);
      }
    }
    private void AddToClaimedAddressTable(J1939Address address)
    {
      if (address.SourceAddress <= 0xFD && !IsAddressClaimed(address.SourceAddress))
      {
         mSyncContext.Send((object x) => { mClaimedAddressesTable.Add(address); }, null);
      }
    }
    private void ClearClaimedAddressTable()
    {
       mSyncContext.Send((object x) => { mClaimedAddressesTable.Clear(); }, null);
    }

    #endregion
    #region Public
    /// <summary>
    /// Calls GoOffBus first, so a second call restarts the listener instead of adding another one.
    /// </summary>
    public bool GoOnBus(String channelName, int baudRate)
    {
      GoOffBus();
      if (mCANConnection.OpenChannel(channelName, baudRate, false) == true && mCANConnection.GoOnBus() == true)
      {
        mCANConnection.SetChannelMask(0x7FF, 0, false);//dont want to get other 11 bit addess messages no need to rx "us" we'll know we're on the bus
        // Kvaser acceptance compares only the masked bits. Here priority and PF bits 0 and 2 are
        // ignored, so PF 0xEA, 0xEB, 0xEE and 0xEF pass with both page bits zero.
        mCANConnection.SetChannelMask(0x3FA0000, 0xEA0000, true);//we only want to rx request and address claim messages
        mCancellationTokenSource    = new CancellationTokenSource();
        // Captured before ClearClaimedAddressTable and the listener start, both of which post
        // through it.
        mSyncContext                = SynchronizationContext.Current;
        ClearClaimedAddressTable();
        Task.Factory.StartNew(ReceiveListener, mCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        // True once the listener has started, not once an address is claimed.
        return mOpeningConnectionEvent.Wait(3000);
      }
      return false;
    }
    public void GoOffBus()
    {
      if (mCANConnection.IsConnected == true)
      {
        mCANConnection.CloseConnection();
      }

      if (mCancellationTokenSource != null)
      {
        mCancellationTokenSource.Cancel();

        // The listener notices cancellation only between reads, which wait up to 1 s, so this wait
        // is capped at 3 s.
        mClosingConnectionEvent.Wait(3000);
      }
      // Assigned to the field, so no PropertyChanged is raised here.
      mClaimedAddress = null;
    }
    public bool ResetBus()
    {
      return mCANConnection.ResetBus();
    }
    /// <summary>
    /// Ignored when not connected. The claim is sent by the listener on its next pass, after the
    /// initial 1 s pause or a read of up to 1 s.
    /// </summary>
    public void ClaimAddress(J1939Address address)
    {
      if (mCANConnection.IsConnected == true)
      {
        if(HasClaimedAddress == true)
        {
          // Removes our previous entry on the caller's thread, not through mSyncContext.
          mClaimedAddressesTable.Remove(ClaimedAddress);
        }
        ClaimedAddress = null;

        mPendingAddressToClaim = address;
      }
    }
    #endregion
    #endregion
    #region Helper Functions
    public bool IsAddressClaimed(int sourceAddress)
    {
      return mClaimedAddressesTable.FirstOrDefault((address) => address.SourceAddress == sourceAddress) != null;
    }
    #endregion
    #region Notifcation
    public event PropertyChangedEventHandler PropertyChanged;
    private void UpdateProperty( String propertyName)
    {
      if ( PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
  }
}
