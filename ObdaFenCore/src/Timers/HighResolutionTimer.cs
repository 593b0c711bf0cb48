/*
 * Raises a periodic tick from a BackgroundWorker thread that busy-waits on a Stopwatch instead of
 * sleeping. Start runs the worker loop. Stop only requests cancellation, which the loop checks
 * while spinning and between ticks. The loop reads the interval, spin count and priority from
 * fields that ChangeInterval and the setters update. Ticks that arrive while notifications are
 * suppressed are counted rather than delivered.
 */
using ObdaFen.Core.Utility;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace ObdaFen.Core.Timers
{
    public sealed class HighResolutionTimer : IDisposable
    {
        public const int MINIMUM_SUPPORTED_INTERVAL_MS = 1;

        public event HighResolutionTimerTickHandler TickEvent;

        private int mInterval = 1000;
        private ThreadPriority mThreadPriorty = ThreadPriority.AboveNormal;
        private bool mSuppress = false;
        private int mMissedTicks = 0;
        private int mSpinIterations = 2000;

        private Stopwatch mStopWatch;
        private BackgroundWorker mWorker;
        private long mDeltaTicks;

        public bool IsHighResolution { get { return Stopwatch.IsHighResolution; } }
        public bool IsRunning { get { return mWorker.IsBusy; } }
        public long Frequency {  get { return Stopwatch.Frequency; } }
        /// <summary>
        /// This is the number of Stopwatch ticks in one millisecond: at a frequency of 10,000,000
        /// it is 10,000, so a 5 ms interval becomes 50,000 ticks.
        /// </summary>
        public long TicksPerMillisecond { get { return Frequency / 1000; } }
        public ThreadPriority ThreadPriority { get { return mThreadPriorty; } set { mThreadPriorty = value; } }
        public long ElapsedMilliseconds { get { return mStopWatch.ElapsedMilliseconds; } }
        public long ElapsedTicks { get { return mStopWatch.ElapsedTicks; } }
        public int Interval { get { return mInterval; } }
        public bool SuppressNotifications { get { return mSuppress; } set { mSuppress = value; } }
        public int MissedTicks { get { return mMissedTicks; } }

        public HighResolutionTimer(HighResolutionTimerTickHandler tick, int interval = 1000)
        {
            ChangeInterval(interval);
            TickEvent += tick;
            mStopWatch = new Stopwatch();
            mWorker = new BackgroundWorker();
            mWorker.DoWork += WorkerDoWork;
            mWorker.WorkerReportsProgress = false;
            mWorker.WorkerSupportsCancellation = true;
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Priority is read only here, so a change to ThreadPriority while running applies from
            // the next Start.
            Thread.CurrentThread.Priority = mThreadPriorty;
            mDeltaTicks = mInterval * TicksPerMillisecond;
            long targetTicks = mDeltaTicks;
            // Each run restarts the missed-tick count and clears suppression, so a
            // SuppressNotifications value set before Start does not carry over.
            mMissedTicks = 0;
            mSuppress = false;
            mStopWatch.Restart();
            while (!mWorker.CancellationPending)
            {
                    // Targets advance by fixed steps from the restart, so lateness does not
                    // accumulate. If a handler overruns an interval, this wait ends at once and
                    // the late ticks fire back to back.
                    while (mStopWatch.ElapsedTicks < targetTicks && !mWorker.CancellationPending)
                    {
                        Thread.SpinWait(mSpinIterations);
                    }
                    // mDeltaTicks is reread on every tick, so ChangeInterval while running takes
                    // effect from the following target without resetting the schedule.
                    targetTicks += mDeltaTicks;
                    if (!mSuppress)
                    {
                        try
                        {
                            TickEvent(this);
                        }
                        catch (Exception ex)
                        {
                            // A failing handler is reported and the timer keeps ticking.
                            Trace.TraceError("HighResolutionTimer tick handler failed: {0}", ex);
                        }
                    }
                    else
                    {
                        mMissedTicks++;
                    }

            }
            mStopWatch.Stop();
        }

        /// <summary>
        /// Start the timer
        /// </summary>
        public void Start()
        {
            // Start does nothing when there is no subscriber or the worker is already busy.
            if (!IsRunning && TickEvent != null)
            {
                mWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Stop the timer.
        /// </summary>
        public void Stop()
        {
            // This returns at once; IsRunning stays true until the loop notices cancellation and
            // DoWork returns.
            mWorker.CancelAsync();
        }

        /// <summary>
        /// Change the interval.  ACTS DIFFERENTLY THAN REGULAR C# TIMER! 
        /// </summary>
        /// <param name="interval">Interval in ms</param>
        public void ChangeInterval(int interval)
        {
            // Intervals below 1 ms are clamped to 1. The spin count per wait grows with the
            // interval, so 1000 ms gives 2000 iterations.
            mInterval = Math.Max(MINIMUM_SUPPORTED_INTERVAL_MS, interval);
            mDeltaTicks = mInterval * TicksPerMillisecond;
            mSpinIterations = 2 * mInterval;
        }

        public void Dispose()
        {
            Stop();
            mWorker.Dispose();
        }
    }
}
