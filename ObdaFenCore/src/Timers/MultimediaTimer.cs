using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ObdaFen.Core.Timers
{
    /// <summary>
    /// Wraps the winmm periodic timer; Tick is raised on the callback thread that winmm uses, not
    /// on the caller's thread.
    /// </summary>
    public class MultimediaTimer : IDisposable
    {
        #region Private Data
        private const int TIME_PERIODIC = 1;
        private const int DEFAULT_DELAY = 1;
        private const int DEFAULT_PERIOD = 1000;

        private const int MILLISECONDS_PER_DAY = 24 * 60 * 60 * 1000;
        private const int MILLISECONDS_PER_HOUR = 60 * 60 * 1000;
        private const int MILLSECONDS_PER_MINUTE = 60 * 1000;
        private const int MILLISECONDS_PER_SECOND = 1000;

        private int mInterval;
        private TimerEventHandler mHandler;

        private int mTimerID;
        private long mTick;

        private bool mIsRunning;
        private bool mSuppress;

        private Stopwatch mStopwatch;
        #endregion

        #region Events
        public event MultimediaTimerElapsedHandler Tick;
        #endregion
        #region Public Data
        public bool SuppressTickEvents { get { return mSuppress; } set { mSuppress = value; } }
        public bool IsRunning { get { return mIsRunning; } }
        public int Interval { get { return mInterval; } }
        public long ElapsedTicks { get { return mStopwatch.ElapsedTicks; } }
        public double ElapsedSeconds { get { return mStopwatch.Elapsed.TotalSeconds; } }
        public double ElapsedMinutes { get { return mStopwatch.Elapsed.TotalMinutes; } }
        public double ElapsedHours { get { return mStopwatch.Elapsed.TotalHours; } }
        public long ElapsedMilliseconds { get { return mStopwatch.ElapsedMilliseconds; } }
        #endregion

        #region Structures and Delegates
        private delegate void TimerEventHandler(int id, int msg, IntPtr user, int dw1, int dw2);
        #endregion

        #region DLL Timer Imports
        [DllImport("winmm.dll")]
        private static extern int timeSetEvent(int delay, int resolution, TimerEventHandler handler, IntPtr user, int eventType);

        [DllImport("winmm.dll")]
        private static extern int timeKillEvent(int id);

        [DllImport("winmm.dll")]
        private static extern int timeBeginPeriod(int msec);

        [DllImport("winmm.dll")]
        private static extern int timeEndPeriod(int msec);
        #endregion

        #region Constructors
        public MultimediaTimer()
        {
            mStopwatch = new Stopwatch();
            mInterval = DEFAULT_PERIOD;
            // The delegate is kept in a field so it is not garbage-collected while native code
            // still holds the callback.
            mHandler = new TimerEventHandler(TickEvent);
            mIsRunning = false;
            mSuppress = false;
        }

        public MultimediaTimer(MultimediaTimerElapsedHandler tick, int period = DEFAULT_PERIOD)
            : this()
        {
            this.Tick += tick;
            mInterval = period;
        }
        #endregion

        #region Tick Event Handler
        // Callback from timeSetEvent. Need to relay the signal back up encapsulating class
        // so the encapsulating class can call the event Tick
        private void TickEvent(int id, int msg, IntPtr user, int dw1, int dw2)
        {
            if (!mSuppress)
            {
                Tick(this);
            }
        }
        #endregion

        #region Public Methodss
        /// <summary>
        /// Starts the timer.  Does nothing if the timer was already started.
        /// 
        /// App will be notified that timer was started after [Interval] ms.
        /// </summary>
        public void Start()
        {
            // Start needs a Tick subscriber; a second Start while running is ignored.
            if (Tick != null && !mIsRunning)
            {
                // Restart the stop-watch
                mStopwatch.Restart();

                // Change timer properties
                timeBeginPeriod(TIME_PERIODIC);
                mTick = DateTime.Now.Ticks;

                // Start timer
                mTimerID = timeSetEvent(mInterval, 0, mHandler, IntPtr.Zero, TIME_PERIODIC);
                mIsRunning = true;
            }
        }

        /// <summary>
        /// Stops the timer.  Does nothing if the timer was already stopped.
        /// </summary>
        public void Stop()
        {
            // Every timeBeginPeriod in Start is matched by timeEndPeriod here, so the system timer
            // resolution is restored.
            if (mIsRunning)
            {
                // Shutdown the timer
                int result = timeKillEvent(mTimerID);

                // Restore timer sick
                timeEndPeriod(TIME_PERIODIC);

                // Mark stuff
                mTimerID = 0;
                mIsRunning = false;

                // Stop the clock'
                mStopwatch.Stop();
            }
        }

        /// <summary>
        /// Restarts the timer.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start();
        }


        /// <summary>Sets a new timer interval to the specified milliseconds.</summary>
        public void ChangeInterval(int interval)
        {
            // Interval changes only take effect on timeSetEvent, so a running timer is stopped and
            // started again with the new value.
            bool restart = IsRunning;
            if (IsRunning)
            {
                Stop();
            }
            mInterval = Math.Max(1, interval);
            if (restart)
            {
                Start();
            }
        }

        /// <summary>Sets a new timer interval to the specified milliseconds.</summary>
        public void ChangeInterval(TimeSpan interval)
        {
            // Sub-millisecond fractions are truncated and the result is at least 1 ms.
            ChangeInterval(Math.Max(1, (int)interval.TotalMilliseconds));
        }

        /// <summary>
        /// Begins destruction of the interface.  The object will be ready for the garbage collector
        /// to be able to do stuff
        /// </summary>
        public void Dispose()
        {
            // Only stops the native timer; there is no finalizer, so a running timer that is never
            // disposed keeps firing.
            if (IsRunning)
            {
                Stop();
            }
        }
        #endregion
    }
}
