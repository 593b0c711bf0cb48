using System;
using System.Diagnostics;
using System.Threading;

namespace ObdaFen.Core.Timers
{
    /// <summary>
    /// Periodic tick source built on a threading timer, with a stopwatch measuring time since the
    /// last Start. Tick runs on a thread-pool thread, so handlers must not assume the caller's
    /// thread.
    /// </summary>
    public class LowResolutionTimer : IDisposable
    {
        /// <summary>
        /// Lower bound applied to every interval given to the constructor or ChangeInterval, so a
        /// zero or negative interval becomes 1 ms.
        /// </summary>
        public int MINIMUM_SUPPORTED_INTERVAL_MS = 1;

        //Public properties
        public event LowResolutionTimerTickHandler Tick;
        public bool IsRunning { get { return mIsRunning; }}
        public int Interval { get { return mInterval; } }
        public long ElapsedTicks { get { return mLowResolutionStopWatch.ElapsedTicks; } }
        public long ElapsedMilliseconds { get { return mLowResolutionStopWatch.ElapsedMilliseconds; } }
        public long Seconds { get { return mLowResolutionStopWatch.ElapsedMilliseconds / 1000; } }
        public TimeSpan Elapsed { get { return mLowResolutionStopWatch.Elapsed; } }
        public int MissedTicks { get { return mMissedTicks; } }
        public bool SuppressTickEvents { get { return mSuppressTickEvents; } set { mSuppressTickEvents = value; } }

        //Local attributes
        private Stopwatch mLowResolutionStopWatch;
        private Timer mLowResolutionTimer;

        private int mInterval = 1000; //Milliseconds
        private bool mIsRunning = false;
        private int mMissedTicks = 0;
        private bool mSuppressTickEvents = false;

        //Constructor
        public LowResolutionTimer(LowResolutionTimerTickHandler tick, int interval = 1000)
        {
            // A value below the minimum is raised to it, e.g. 0 becomes 1.
            mInterval = Math.Max(interval, MINIMUM_SUPPORTED_INTERVAL_MS);
            mLowResolutionStopWatch = new Stopwatch();
            // Created disarmed (infinite due time and period); nothing fires until Start.
            mLowResolutionTimer = new Timer(OnLowResolutionTimerTick, null, Timeout.Infinite, Timeout.Infinite);
            if (tick != null)
                Tick += tick;
        }

        //Event handler
        private void OnLowResolutionTimerTick(object state)
        {
            // While ticks are suppressed the timer keeps running and each skipped tick is counted
            // instead of raised.
            if (!mSuppressTickEvents)
                Tick(this);
            else
                mMissedTicks += 1;
        }

        //Public methods
        public void Stop()
        {
            if (mIsRunning == false)
                return;

            mLowResolutionStopWatch.Stop();
            mLowResolutionTimer.Change(Timeout.Infinite, Timeout.Infinite);

            mIsRunning = false;
        }

        //Note: Included an initial delay in case there is some code that needs to be run asynchronously
        //before the first tick is sent. Defaults to 0.
        public void Start(int initialDelay = 0)
        {
            // Starting without a subscriber is refused, because the callback invokes Tick without
            // a null check.
            if (mIsRunning == true || Tick == null)
                return;

            mIsRunning = true;
            mMissedTicks = 0;

            // A negative initial delay is clamped to 0, so the first tick is queued at once.
            mLowResolutionTimer.Change(Math.Max(0, initialDelay), mInterval);
            mLowResolutionStopWatch.Restart();
        }

        public void Reset()
        {
            Stop();

            // Stop only pauses the stopwatch; clearing it here makes Restart measure from zero.
            mLowResolutionStopWatch.Reset();
            mMissedTicks = 0;
            mSuppressTickEvents = false;
        }

        //Note: Included an initial delay in case there is some code that needs to be run asynchronously
        //before the first tick is sent. Defaults to 0.
        public void Restart(int initialDelay = 0)
        {
            Reset();
            Start(initialDelay);
        }

        //Use this carefully - it will cause a hard reset on the timeout clocks if the timer is running.
        public void ChangeInterval(int interval)
        {
            // Captured before Stop, since Stop clears mIsRunning.
            var restart = mIsRunning;
            Stop();
            mInterval = Math.Max(interval, MINIMUM_SUPPORTED_INTERVAL_MS);
            // Restart also clears the missed-tick count, the stopwatch and the suppression flag.
            if (restart == true)
                Restart();
        }

        /// <summary>
        /// Once disposed, the timer cannot be restarted; Start would call Change on a disposed
        /// timer.
        /// </summary>
        public void Dispose()
        {
            Stop();

            if (mLowResolutionTimer != null)
                mLowResolutionTimer.Dispose();
        }
    }
}
