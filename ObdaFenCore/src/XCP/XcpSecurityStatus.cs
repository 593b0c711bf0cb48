  using System.ComponentModel;
  
  namespace ObdaFen.Core.XCP
  {
      /// <summary>
      /// Represents the security status of an XCP slave.
      /// </summary>
      public class XcpSecurityStatus : INotifyPropertyChanged
      {
          /// <summary>
          /// These change only through the private setters or the constructors, so outside code can
          /// alter lock state only through Update or Reset.
          /// </summary>
          private bool mIsDaqLocked;
          private bool mIsStimLocked;
          private bool mIsPgmLocked;
          private bool mIsCalLocked;
  
          /// <summary>
          /// Gets a value indicating whether the DAQ is protected by security.
          /// </summary>
          /// <value>
          /// True if locked otherwise false.
          /// </value>
          public bool IsDaqLocked
          {
              get { return mIsDaqLocked; }
              // Notifies on every assignment, even when the value is unchanged, so Update and
              // Reset always raise four events.
              private set
              {
                  mIsDaqLocked = value;
                  PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDaqLocked)));
              }
          }
  
          /// <summary>
          /// Gets a value indicating whether the STIM is protected by security.
          /// </summary>
          /// <value>
          /// True if locked otherwise false.
          /// </value>
          public bool IsStimLocked
          {
              get { return mIsStimLocked; }
              private set
              {
                  mIsStimLocked = value;
                  PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsStimLocked)));
              }
          }
  
          /// <summary>
          /// Gets a value indicating whether the programming is protected by security.
          /// </summary>
          /// <value>
          /// True if locked otherwise false.
          /// </value>
          public bool IsPgmLocked
          {
              get { return mIsPgmLocked; }
              private set
              {
                  mIsPgmLocked = value;
                  PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPgmLocked)));
              }
          }
  
          /// <summary>
          /// Gets a value indicating whether the calibration is protected by security.
          /// </summary>
          /// <value>
          /// True if locked otherwise false.
          /// </value>
          public bool IsCalLocked
          {
              get { return mIsCalLocked; }
              private set
              {
                  mIsCalLocked = value;
                  PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCalLocked)));
              }
          }
  
          /// <summary>
          /// Initializes a new instance of the <see cref="XcpSecurityStatus"/> class.
          /// </summary>
          public XcpSecurityStatus()
          {
              // Starts fully locked so nothing is treated as unlocked before a status has been
              // read. Fields are set directly because no handler can be attached yet.
              mIsDaqLocked  = true;
              mIsPgmLocked  = true;
              mIsStimLocked = true;
              mIsCalLocked  = true;
          }
  
          /// <summary>
          /// Initializes a new instance of the <see cref="XcpSecurityStatus"/> class.
          /// </summary>
          /// <param name="status">The status.</param>
          public XcpSecurityStatus(CAN.XCPStatusResponseData status)
          {
              // Fields are written directly, so building from a status raises no change events.
              mIsDaqLocked  = status.IsDAQProtected;
              mIsPgmLocked  = status.IsProgrammingProtected;
              mIsStimLocked = status.IsSTIMProtected;
              mIsCalLocked  = status.IsCalibrationPagingProtected;
          }
          /// <summary>
          /// Updates the specified status.
          /// </summary>
          /// <param name="status">The status.</param>
          public void Update(CAN.XCPStatusResponseData status)
          {
              // Each assignment raises its own event at once, so a handler reacting to IsDaqLocked
              // still sees the other three flags from the previous status.
              IsDaqLocked  = status.IsDAQProtected;
              IsPgmLocked  = status.IsProgrammingProtected;
              IsStimLocked = status.IsSTIMProtected;
              IsCalLocked  = status.IsCalibrationPagingProtected;
  
          }
          /// <summary>
          /// Resets this instance.
          /// </summary>
          public void Reset()
          {
              // Returns to the same all-locked state as the parameterless constructor, but goes
              // through the setters so bound views refresh.
              IsDaqLocked = true;
              IsPgmLocked = true;
              IsStimLocked = true;
              IsCalLocked = true;
          }
          /// <summary>
          /// Updates the specified connection.
          /// </summary>
          /// <param name="connection">The connection.</param>
          public void Update(CAN.XCPConnectionResponseData connection)
          {
              IsDaqLocked  = connection.DAQListsAvailable;
              IsPgmLocked  = connection.ProgrammingAvailable;
              IsStimLocked = connection.StimulationAvailable;
              IsCalLocked  = connection.CalibrationPagingAvailable;
          }
          /// <summary>
          /// Occurs when a property value changes.
          /// </summary>
          public event PropertyChangedEventHandler PropertyChanged;
      }
  }
