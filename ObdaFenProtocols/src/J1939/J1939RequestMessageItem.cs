/*
 * Tracks the request schedule and transport state of one J1939 message. DecrementTimer counts the
 * remaining time down by a tick interval, RequestPending turns true once it reaches zero, and
 * ResetTimer restarts the countdown from RequestRate. The message's multipacket flag and the
 * destination address decide RequestState. A non-Valid RequestStatus switches the item off when
 * AutoDisableOnInvalidStatus is set.
 */
using System;
using System.ComponentModel;

namespace ObdaFen.Protocols.J1939
{
  public class J1939RequestMessageItem : INotifyPropertyChanged
  {
    #region Public members

    public event EventHandler<EventArgs> RequestStateChanged;
    public event EventHandler<EventArgs> IsEnabledChanged;

    /// <summary>
    /// Floor for RequestRate, which makes it the shortest allowed period in milliseconds.
    /// </summary>
    public const Int32 MAXIMUM_REQUEST_RATE_MS = 100;
    public const Int32 REQUEST_RATE_RESOLUTION_MS = 100;
    /// <summary>
    /// 254 is ignored by the DestinationAddress setter; 255 selects BAM for multipacket messages.
    /// </summary>
    public const Int32 NULL_ADDRESS = 254;
    public const Int32 GLOBAL_ADDRESS = 255;

    #endregion

    #region Private members

    private Boolean mIsEnabled;
    private Boolean mAutoDisableOnInvalidStatus;
    private Boolean mIsMultipacket;
    private J1939Identifier mIdentifier;
    private Int32 mDestinationAddress;
    private Int32 mTimeRemainingBeforeNextRequest;
    private J1939RequestState mRequestState;
    private J1939RequestStatus mRequestStatus;
    private Int32 mRequestRate;
    private DateTime mLastRequestTime;
    private String mMessageName;

    #endregion

    #region Interface

    #region Setters

    public Boolean IsEnabled
    {
      get { return mIsEnabled; }
      // Raises PropertyChanged and IsEnabledChanged on every set, even when the value is
      // unchanged.
      set
      {
        mIsEnabled = value;
        UpdateProperty( "IsEnabled" );
        if( IsEnabledChanged != null ) { IsEnabledChanged( this, EventArgs.Empty ); }
      }
    }

    public Boolean AutoDisableOnInvalidStatus
    {
      get { return mAutoDisableOnInvalidStatus; }
      set
      {
        mAutoDisableOnInvalidStatus = value;
        UpdateProperty( "AutoDisableOnInvalidStatus" );
        // Turning auto-disable on while the item is enabled with a non-Valid status disables it
        // immediately.
        if( mAutoDisableOnInvalidStatus && mIsEnabled && mRequestStatus != J1939RequestStatus.Valid ) { IsEnabled = false; }
      }
    }

    public DateTime LastRequestTime
    {
      get { return mLastRequestTime; }
      set
      {
        mLastRequestTime = value;
        UpdateProperty( "LastRequestTime" );
      }
    }

    #endregion

    #region Getters

    public Boolean IsMultipacket
    {
      get { return mIsMultipacket; }
      private set
      {
        mIsMultipacket = value;
        UpdateProperty( "IsMultipacket" );
      }
    }

    public Int32 Pgn
    {
      get { return mIdentifier.Pgn; }
    }

    public Int32 DestinationAddress
    {
      get { return mDestinationAddress; }
      // Setting 254 keeps the previous address. For multipacket messages the address also picks
      // the transport: 255 gives BAM and any other value gives RTSCTS. Single-packet messages keep
      // their state.
      set
      {
        mDestinationAddress = ( value == NULL_ADDRESS ) ? mDestinationAddress : value;
        if( mIsMultipacket )
        {
          if( mDestinationAddress == GLOBAL_ADDRESS ) { RequestState = J1939RequestState.BAM; }
          else { RequestState = J1939RequestState.RTSCTS; }
        }
        UpdateProperty( "DestinationAddress" );
      }
    }

    public Int32 TimeRemainingBeforeNextRequest
    {
      get { return mTimeRemainingBeforeNextRequest; }
      set { mTimeRemainingBeforeNextRequest = value; }
    }

    /// <summary>
    /// True once the countdown reaches zero or below. Example: with a rate of 1000 and 300 ms
    /// ticks, the countdown goes 700, 400, 100, -200, so the request becomes pending on the fourth
    /// tick.
    /// </summary>
    public Boolean RequestPending
    {
      get { return mTimeRemainingBeforeNextRequest <= 0; }
    }

    public J1939RequestState RequestState
    {
      get { return mRequestState; }
      private set
      {
        mRequestState = value;
        UpdateProperty( "RequestState" );
        // RequestStateChanged fires on every assignment, including a repeated BAM or RTSCTS set by
        // DestinationAddress.
        if( RequestStateChanged != null ) { RequestStateChanged.Invoke( this, EventArgs.Empty ); }
      }
    }

    public J1939RequestStatus RequestStatus
    {
      get { return mRequestStatus; }
      set 
      { 
        mRequestStatus = value;
        UpdateProperty( "RequestStatus" );
        // A non-Valid status with auto-disable on turns IsEnabled off, which also raises
        // IsEnabledChanged.
        if( mAutoDisableOnInvalidStatus && mIsEnabled && mRequestStatus != J1939RequestStatus.Valid ) { IsEnabled = false; }
      }
    }

    public Int32 RequestRate
    {
      get { return mRequestRate; }
      set
      {
        // Rounds down to a multiple of 100 ms with a 100 ms floor: 250 becomes 200, 1999 becomes
        // 1900, and 50 becomes 0 and is then raised to 100.
        mRequestRate = Math.Max( MAXIMUM_REQUEST_RATE_MS, value - ( value % REQUEST_RATE_RESOLUTION_MS ) );
        UpdateProperty( "RequestRate" );
      }
    }

    public String MessageName
    {
      get { return mMessageName; }
    }

    public J1939Identifier Identifier
    {
      get { return mIdentifier; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// SetIdentifier runs first, so IsMultipacket is set before the DestinationAddress setter reads
    /// it. The item starts disabled, with status Valid, a 1000 ms rate and a zero timer, so its
    /// first request is pending right away.
    /// </summary>
    public J1939RequestMessageItem( J1939Message message )
    {
      SetIdentifier( message );
      mMessageName = message.Name;
      mAutoDisableOnInvalidStatus = true;
      mTimeRemainingBeforeNextRequest = 0;
      mRequestStatus = J1939RequestStatus.Valid;
      mRequestRate = 1000;
    }

    #endregion

    #region Setup

    private void SetIdentifier( J1939Message message )
    {
      mIdentifier = new J1939Identifier( message.Identifier.Identifier );
      this.IsMultipacket = message.IsMultipacketMessage;
      // Multipacket messages start at the global address, which the DestinationAddress setter
      // turns into BAM. Single-packet messages become OnDemand and keep destination 0.
      if( mIsMultipacket ) { DestinationAddress = GLOBAL_ADDRESS; }
      else { RequestState = J1939RequestState.OnDemand; }
    }

    #endregion

    #region Public methods

    public void DecrementTimer( Int32 interval )
    {
      // No lower bound is applied; the remaining time can go negative, which still counts as
      // pending.
      mTimeRemainingBeforeNextRequest -= interval;
    }

    public void ResetTimer()
    {
      mTimeRemainingBeforeNextRequest = mRequestRate;
    }

    #endregion

    #endregion
    #region INotifyPropertyChanged members

    public event PropertyChangedEventHandler PropertyChanged;

    private void UpdateProperty( string propertyName )
    {
      if( this.PropertyChanged != null )
      {
        this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
      }
    }

    #endregion
  }
}
