using System;
using System.Threading;

namespace ObdaFen.Core.Timers
{
    /// <summary>
    /// Delegate used to define the call back function when a watchdog timer expires.
    /// </summary>
    /// <param name="watchdog">The watchdog timer that expired and caused this call back to be fired.</param>
    public delegate void WatchdogTimerExpiredHandler(WatchdogTimer watchdog);

    /// <summary>
    /// Class used to implement a high resolution watchdog timer that requires resets to prevent an expiration
    /// timeout condition from occurring.
    /// </summary>
    public class WatchdogTimer : IDisposable
    {
        #region Private Variables

        private string                          mName = "";
        private string                          mIdentifier = "";
        private int                             mTimeout = 1000;
        private WatchdogTimerExpiredHandler     mTimerExpiredEvent;
        /// <summary>
        /// Starts as DISABLED, so the Reset calls made during construction through
        /// MillisecondTimeout leave the low resolution timer stopped.
        /// </summary>
        private WatchdogState                   mState = WatchdogState.DISABLED;

        /// <summary>
        /// Only the constructor assigns these, and it creates exactly one of them; IsHighResolution
        /// tells which by testing for null.
        /// </summary>
        private MultimediaTimer                 mHighResolutionTimer;
        private Timer                           mLowResolutionTimer;

        #endregion

        #region Public Properties

        /// <summary>
        /// Get or Set the name of the watchdog timer.
        /// </summary>
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// The unique string associated with the watchdog timer.
        /// </summary>
        public string Identifier
        {
            get { return mIdentifier; }
        }

        /// <summary>
        /// Determines whether the watchdog timer is enabled.
        /// </summary>
        public bool IsEnabled
        {
            // Every state other than DISABLED counts as enabled, including EXPIRED and SUSPENDED.
            get { return mState != WatchdogState.DISABLED; }
            set
            {
                if (value == true)
                {
                    // Enable then reset!
                    mState = WatchdogState.RESETTING;
                    if (IsHighResolution)
                    {
                        // Start the High Resolution Timer
                        mHighResolutionTimer.Start();
                    }
                    // The state is set to RESETTING first because Reset ignores (high resolution)
                    // or stops (low resolution) a DISABLED watchdog. From RESETTING, Reset moves
                    // to ACTIVE and arms the timer.
                    Reset();
                }
                else
                {
                    // Disable!
                    mState = WatchdogState.DISABLED;

                    // Disabling only changes state and stops the timer; the expiry handler is not
                    // raised. Change(-1, -1) stops a System.Threading.Timer without disposing it,
                    // so it can be armed again.
                    if (IsHighResolution)
                    {
                        // Stop the high resolution timer
                        mHighResolutionTimer.Stop();
                    }
                    else
                    {
                        // Stop the low resolution timer
                        mLowResolutionTimer.Change(-1, -1);
                    }
                }

            }
        }

        /// <summary>
        /// Determines the timer's expiration timeout in milliseconds. Values below 1 are
        /// treated as 1. The timer event interval
        /// is typically 1 millisecond with the MM High Resolution timer and 15.625
        /// milliseconds with the Windows Thread based timer event.
        /// </summary>
        public int MillisecondTimeout
        {
            get { return mTimeout; }
            set
            {
                // Example: a value of 0 or -50 becomes 1.
                mTimeout = Math.Max(1, value);

                // High resolution: the value becomes the tick period. Low resolution: Reset
                // restarts the countdown with the new value when ACTIVE, and also re-arms an
                // EXPIRED or SUSPENDED watchdog. It keeps the timer stopped when DISABLED, and in
                // RESET the running countdown keeps its old length.
                if (IsHighResolution)
                {
                    mHighResolutionTimer.ChangeInterval(mTimeout);
                }
                else
                {
                    Reset();
                }
            }
        }


        /// <summary>
        /// The state of the watchdog timer.
        /// </summary>
        public WatchdogState State
        {
            get { return mState; }
        }

        /// <summary>
        /// Determines if the watchdog timer is the high resolution version, which uses the windows
        /// multimedia timer.
        /// </summary>
        public bool IsHighResolution
        {
            get { return mHighResolutionTimer != null; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Class constructor for WatchdogTimer.
        /// </summary>
        /// <param name="timeout">The expiration time in milliseconds.</param>
        /// <param name="highResolution">Sets whether the watchdog is highresolution or not.</param>
        /// <param name="timerExpiredHandler">The delegate pointer of the timer expiration callback function.</param>
        public WatchdogTimer(int timeout, bool highResolution, WatchdogTimerExpiredHandler timerExpiredHandler)
        {
            if (timerExpiredHandler == null)
            {
                throw new ArgumentNullException("Must supply a valid timer expiration event handler!");
            }

            if (highResolution)
            {
                mHighResolutionTimer = new MultimediaTimer();
                mHighResolutionTimer.Tick += OnHighResolutionTimerTick;
                mHighResolutionTimer.ChangeInterval(timeout);
            }
            else
            {
                mLowResolutionTimer = new Timer(OnLowResolutionTimerEvent, null, -1, -1);
            }

            // This runs while the state is still DISABLED, so no timer is started here, and
            // nothing can fire before the handler is stored.
            MillisecondTimeout = timeout;
            mTimerExpiredEvent = timerExpiredHandler;
            // Each instance gets a new GUID, which Equals and ToString use.
            mIdentifier = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Class constructor for WatchdogTimer.
        /// </summary>
        /// <param name="timeout">The expiration time in milliseconds.</param>
        /// <param name="highResolution">Sets whether the watchdog is highresolution or not.</param>
        /// <param name="initialState">If true, watchdog starts immediately, otherwise call ENABLE method for watchdog to start.</param>
        /// <param name="timerExpiredHandler">The delegate pointer of the timer expiration callback function.</param>
        public WatchdogTimer(int timeout, bool highResolution, bool initialState, WatchdogTimerExpiredHandler timerExpiredHandler)
            : this(timeout, highResolution, timerExpiredHandler)
        {
            // True arms the watchdog immediately; false leaves it DISABLED until Enable is called.
            IsEnabled = initialState;
        }

        /// <summary>
        /// Class constructor for WatchdogTimer.
        /// </summary>
        /// <param name="timeout">The expiration time in milliseconds.</param>
        /// <param name="highResolution">Sets whether the watchdog is highresolution or not.</param>
        /// <param name="name">The name of the watchdog timer.</param>
        /// <param name="timerExpiredHandler">The delegate pointer of the timer expiration callback function.</param>
        public WatchdogTimer(int timeout, bool highResolution,  string name, WatchdogTimerExpiredHandler timerExpiredHandler)
            :this(timeout, highResolution, timerExpiredHandler)
        {
            mName = name;
        }

        /// <summary>
        /// Class constructor for WatchdogTimer.
        /// </summary>
        /// <param name="timeout">The expiration time in milliseconds.</param>
        /// <param name="highResolution">Sets whether the watchdog is highresolution or not.</param>
        /// <param name="initialState">If true, watchdog starts immediately, otherwise call ENABLE method for watchdog to start.</param>
        /// <param name="name">The name of the watchdog timer.</param>
        /// <param name="timerExpiredHandler">The delegate pointer of the timer expiration callback function.</param>
        public WatchdogTimer(int timeout, bool highResolution,  bool initialState, string name, WatchdogTimerExpiredHandler timerExpiredHandler)
            : this(timeout, highResolution, initialState, timerExpiredHandler)
        {
            mName = name;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the watchdog timer.
        /// </summary>
        public void Reset()
        {
            // Reset feeds the watchdog, and each timer event checks it: ACTIVE at an event means
            // no Reset since the previous one. Example with a 100 ms timeout on the low resolution
            // path: the last Reset at 0 ms restarts the countdown, the event at 100 ms turns RESET
            // into ACTIVE, and expiry comes at about 200 ms. On the high resolution path the
            // period does not restart, so expiry falls between one and two periods after the last
            // Reset.
            if (IsHighResolution)
            {
                switch (mState)
                {
                    case WatchdogState.ACTIVE:
                        // Set to RESET state
                        mState = WatchdogState.RESET;

                        if (mHighResolutionTimer.IsRunning == false)
                        {
                            // Start HR Timer
                            mHighResolutionTimer.Start();
                        }
                        break;

                    // Repeated Reset calls before the next timer event change nothing.
                    case WatchdogState.RESET:
                        // Do Nothing
                        break;

                    // Reset does not re-arm a disabled watchdog; it must be enabled instead.
                    case WatchdogState.DISABLED:
                        // Do Nothing
                        break;

                    // Reached from RESETTING, EXPIRED and SUSPENDED, so Reset re-arms an expired
                    // or suspended watchdog.
                    default:
                        // Set to ACTIVE state, Timer should be already be running
                        mState = WatchdogState.ACTIVE;

                        if (mHighResolutionTimer.IsRunning == false)
                        {
                            // Start HR Timer
                            mHighResolutionTimer.Start();
                        }
                        break;
                }
            }
            else
            {
                switch (mState)
                {
                    case WatchdogState.ACTIVE:
                        // Set to RESET State
                        mState = WatchdogState.RESET;
                        // The countdown restarts from the full timeout on the first Reset after
                        // each event.
                        mLowResolutionTimer.Change(MillisecondTimeout, -1);
                        break;
                    case WatchdogState.RESET:
                        // Do Nothing
                        break;
                    case WatchdogState.DISABLED:
                        // Stop the timer
                        mLowResolutionTimer.Change(-1, -1);
                        break;
                    default:
                        // Set to Active State
                        // Reset it
                        mState = WatchdogState.ACTIVE;
                        mLowResolutionTimer.Change(MillisecondTimeout, -1);
                        break;
                }
            }

        }

        /// <summary>
        /// Enables the watchdog timer.
        /// </summary>
        public void Enable()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// Disables the watchdog timer.
        /// </summary>
        public void Disable()
        {
            IsEnabled = false;
        }

        #endregion

        #region Private Methods

        private void OnHighResolutionTimerTick(MultimediaTimer timer)
        {
            // Use MM Timer for accuracy
            switch (mState)
            {
                case WatchdogState.ACTIVE:
                    // Timer has reached the end of its timeout and was not reset, therefore mark it expired.
                    mState = WatchdogState.EXPIRED;
                    // The timer is stopped before the handler runs, so no further ticks arrive. A
                    // Reset from inside the handler takes the default branch and starts the timer
                    // again.
                    mHighResolutionTimer.Stop();
                    mTimerExpiredEvent(this);
                    break;

                case WatchdogState.RESET:
                    // Timer seems to be running fine, reset then change to ACTIVE state
                    mState = WatchdogState.RESETTING;
                    // RESETTING makes Reset take its default branch, which turns the state back
                    // into ACTIVE and waits one more interval.
                    Reset();
                    break;

                case WatchdogState.DISABLED:
                    // Stop and do nothing
                    mHighResolutionTimer.Stop();
                    break;

                // Reached from RESETTING, EXPIRED or SUSPENDED. The timer stays stopped until
                // Reset or enabling re-arms it.
                default:
                    // If we fell through to here then there was a transition error, suspend it and stop the timer.
                    mState = WatchdogState.SUSPENDED;
                    mHighResolutionTimer.Stop();
                    break;
            }
        }

        private void OnLowResolutionTimerEvent(object sender)
        {
            // Use .NET Timer
            switch (mState)
            {
                case WatchdogState.ACTIVE:
                    // Timer has reached the end of its timeout and was not reset, therefore mark it expired.
                    mState = WatchdogState.EXPIRED;
                    mLowResolutionTimer.Change(-1, -1);
                    // The handler runs on the System.Threading.Timer callback thread, not on the
                    // thread that created the watchdog.
                    mTimerExpiredEvent(this);
                    break;

                case WatchdogState.RESET:
                    // Timer seems to be running fine, reset then change to ACTIVE state
                    mState = WatchdogState.RESETTING;
                    Reset();
                    break;

                case WatchdogState.DISABLED:
                    // Stop and do nothing
                    mLowResolutionTimer.Change(-1, -1);
                    break;

                default:
                    // If we fell through to here then there was a transition error, suspend it and stop the timer.
                    mState = WatchdogState.SUSPENDED;
                    mLowResolutionTimer.Change(-1, -1);
                    break;
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj is WatchdogTimer)
            {
                // Two watchdogs are equal only when they share the same Identifier GUID.
                return (obj as WatchdogTimer).Identifier.Equals(Identifier);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return Identifier.ToString();
        }

        public void Dispose()
        {
            // Disabling first stops the running timer before it is disposed.
            IsEnabled = false;
            if (mLowResolutionTimer != null)
            {
                mLowResolutionTimer.Dispose();
            }
            if (mHighResolutionTimer != null)
            {
                mHighResolutionTimer.Dispose();
            }
        }


    }
}
