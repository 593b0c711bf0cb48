/*
 * Double-buffers values between a producer and a consumer. The producer calls AddValue to write
 * into whichever of two fixed arrays is active. The consumer calls RequestValues, which hands over
 * that array with inclusive start and end indices and makes the other array active with its write
 * position back at 0. The handed-over array is written again after the following swap, so it must
 * be read before the next RequestValues call. PointDualBuffer does the same with lists of points,
 * handing over each list and replacing it, and can generate one coordinate from a running value
 * stepped by Interval.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ObdaFen.Core.Utility
{
    public class DualBuffer<T>
    {
        private int mBufferCapacity;
        private T[] mBuffer1;
        private T[] mBuffer2;
        /// <summary>
        /// Selects which array AddValue writes into; RequestValues flips it.
        /// </summary>
        private bool mIsBuffer1Active;
        private DualBufferOverflowAction mOverflowAction;
        /// <summary>
        /// Next write index in the active array; both arrays share it, and it is reset to 0 on each
        /// swap.
        /// </summary>
        private int mEndPointer;
        /// <summary>
        /// Set when the CIRCULAR write position wraps, so RequestValues knows the oldest value sits
        /// at the write position instead of slot 0. It is kept per array and cleared when that
        /// array is handed over.
        /// </summary>
        private bool mBuffer1HasRolledOver;
        private bool mBuffer2HasRolledOver;

        public event DualBufferFullHandler BufferFullEvent;

        public int Capacity { get { return mBufferCapacity; } }
        public DualBufferOverflowAction OverflowAction { get { return mOverflowAction; } set { mOverflowAction = value; } }

        public DualBuffer(int capacity, DualBufferOverflowAction overflowAction)
        {
            mBufferCapacity = capacity;
            mBuffer1 = new T[capacity];
            mBuffer2 = new T[capacity];
            mIsBuffer1Active = true;
            mOverflowAction = overflowAction;
            mEndPointer = 0;
            mBuffer1HasRolledOver = false;
            mBuffer2HasRolledOver = false;
        }

        /// <summary>
        /// Synchronized holds the instance lock for the whole call, so AddValue and RequestValues
        /// never interleave with each other.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddValue(T value)
        {
            // In SATURATE mode, writes stop once the active array is full; values added after that
            // are dropped until RequestValues swaps buffers.
            if (mOverflowAction == DualBufferOverflowAction.SATURATE && mEndPointer < mBufferCapacity)
            {
                if (mIsBuffer1Active)
                {
                    lock (mBuffer1)
                    {
                        mBuffer1[mEndPointer++] = value;
                    }
                }
                else
                {
                    lock (mBuffer2)
                    {
                        mBuffer2[mEndPointer++] = value;
                    }
                }
                // The event fires only on the write that fills the array; later dropped writes
                // raise nothing.
                if (mEndPointer >= mBufferCapacity && BufferFullEvent != null)
                {
                    BufferFullEvent(mBufferCapacity);
                }
            }
            else if (mOverflowAction == DualBufferOverflowAction.CIRCULAR)
            {
                // CIRCULAR mode wraps: on a full buffer the event fires, writing restarts at slot
                // 0 and the rolled-over flag marks the oldest data as starting at mEndPointer.
                if (mIsBuffer1Active)
                {
                    // The full event fires when the value after the last slot arrives, before slot
                    // 0 is overwritten. With capacity 4, the fifth AddValue raises it, writes slot
                    // 0 and leaves the pointer at 1.
                    if (mEndPointer >= mBufferCapacity)
                    {
                        if (BufferFullEvent != null)
                        {
                            BufferFullEvent(mBufferCapacity);
                        }
                        mEndPointer = 0;
                        mBuffer1HasRolledOver = true;
                    }
                    lock (mBuffer1)
                    {
                        mBuffer1[mEndPointer++] = value;
                    }
                }
                else
                {
                    if (mEndPointer >= mBufferCapacity)
                    {
                        if (BufferFullEvent != null)
                        {
                            BufferFullEvent(mBufferCapacity);
                        }
                        mEndPointer = 0;
                        mBuffer2HasRolledOver = true;
                    }
                    lock (mBuffer2)
                    {
                        mBuffer2[mEndPointer++] = value;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool RequestValues(out T[] values, out int startPointer, out int endPointer)
        {
            // In SATURATE mode an empty buffer is not swapped and falls through to the final branch,
            // returning null values and false.
            if (mOverflowAction == DualBufferOverflowAction.SATURATE && mEndPointer > 0)
            {
                // The swap happens before the array is returned, so values added from now on go to
                // the other array.
                if (mIsBuffer1Active)
                {
                    int index = mEndPointer;
                    mIsBuffer1Active = false;
                    mEndPointer = 0;
                    lock (mBuffer1)
                    {
                        values = mBuffer1;
                        startPointer = 0;
                        // endPointer is inclusive: after 5 writes the data is in slots 0 to 4, and
                        // a SATURATE request that has data always returns true.
                        endPointer = Math.Max(0, index - 1);
                        return (endPointer - startPointer) >= 0;
                    }
                }
                else
                {
                    int index = mEndPointer;
                    mIsBuffer1Active = true;
                    mEndPointer = 0;
                    lock (mBuffer2)
                    {
                        values = mBuffer2;
                        startPointer = 0;
                        endPointer = Math.Max(0, index - 1);
                        return (endPointer - startPointer) >= 0;
                    }
                }
            }
            else if (mOverflowAction == DualBufferOverflowAction.CIRCULAR)
            {
                if (mIsBuffer1Active)
                {
                    int index = mEndPointer;
                    mIsBuffer1Active = false;
                    mEndPointer = 0;
                    lock (mBuffer1)
                    {
                        values = mBuffer1;
                        if (mBuffer1HasRolledOver)
                        {
                            // After a rollover the oldest sample is at the write position; with
                            // capacity 8 and index 3 the data runs from 3, wraps past 7, and ends
                            // at 2. A full array (index 8) runs from 0 to 7.
                            startPointer = index % mBufferCapacity;
                            endPointer = (startPointer + mBufferCapacity - 1) % mBufferCapacity;
                        }
                        else
                        {
                            startPointer = 0;
                            // Without a rollover only slots 0 to index-1 are new. An untouched
                            // array gives start 0, end 0 and a false result.
                            endPointer = Math.Max(0, index - 1);
                        }
                        // Clearing the flag here means the array starts unwrapped when it becomes
                        // active again.
                        mBuffer1HasRolledOver = false;
                        // True when a value was written; a single sample gives start 0 and end 0.
                        return index > 0;
                    }
                }
                else
                {
                    int index = mEndPointer;
                    mIsBuffer1Active = true;
                    mEndPointer = 0;
                    lock (mBuffer2)
                    {
                        values = mBuffer2;
                        if (mBuffer2HasRolledOver)
                        {
                            startPointer = index % mBufferCapacity;
                            endPointer = (startPointer + mBufferCapacity - 1) % mBufferCapacity;
                        }
                        else
                        {
                            startPointer = 0;
                            endPointer = Math.Max(0, index - 1);
                        }
                        mBuffer2HasRolledOver = false;
                        return index > 0;
                    }
                }
            }
            else
            {
                // Reached in SATURATE mode when nothing was written since the last swap, or for
                // any other OverflowAction; no swap happens.
                values = null;
                startPointer = 0;
                endPointer = 0;
                return false;
            }
        }

        /// <summary>
        /// Rewinds the write position and clears both rollover flags without swapping arrays or
        /// clearing their contents, and without the instance lock the other methods take.
        /// </summary>
        public void Reset()
        {
            mEndPointer = 0;
            mBuffer1HasRolledOver = false;
            mBuffer2HasRolledOver = false;
        }
    }

    public class PointDualBuffer
    {
        private int mBufferCapacity;
        private List<Point> mBuffer1;
        private List<Point> mBuffer2;
        private bool mIsBuffer1Active;
        /// <summary>
        /// Step added to the running coordinate before each generated point.
        /// </summary>
        private double mInterval;
        /// <summary>
        /// Running coordinate used by AddYValue and AddXValue. RequestValues does not reset it, so
        /// generated values continue across batches.
        /// </summary>
        private double mUpdateUnknownValue; // Basically becomes update time or requeset time !!!

        public event BufferFullHandler BufferFullEvent;

        public int Capacity { get { return mBufferCapacity; } }
        public double Interval { get { return mInterval; } set { mInterval = value; } }

        public PointDualBuffer(int capacity)
        {
            mBufferCapacity = capacity;
            mBuffer1 = new List<Point>(capacity);
            mBuffer2 = new List<Point>(capacity);
            mIsBuffer1Active = true;
            mInterval = 1.0;
            mUpdateUnknownValue = 0.0;
        }

        public PointDualBuffer(int capacity, double interval)
            : this(capacity)
        {
            mInterval = interval;
        }

        /// <summary>
        /// Adds the point while the active list is below capacity. Once the list is full, every
        /// further call drops its point and raises BufferFullEvent again, so the event fires once
        /// per dropped value.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddValue(double x, double y)
        {
            if (mIsBuffer1Active)
            {
                lock (mBuffer1)
                {
                    if (mBuffer1.Count < mBufferCapacity)
                    {
                        mBuffer1.Add(new Point(x, y));
                    }
                    else if (BufferFullEvent != null)
                    {
                        BufferFullEvent(this);
                    }
                }
            }
            else
            {
                lock (mBuffer2)
                {
                    if (mBuffer2.Count < mBufferCapacity)
                    {
                        mBuffer2.Add(new Point(x, y));
                    }
                    else if (BufferFullEvent != null)
                    {
                        BufferFullEvent(this);
                    }
                }
            }
        }

        /// <summary>
        /// The running value is advanced only when a point is stored. With Interval 0.5 starting
        /// from 0, three calls store x values 0.5, 1.0 and 1.5, and dropped values leave the
        /// running value unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddYValue(double y)
        {
            if (mIsBuffer1Active)
            {
                lock (mBuffer1)
                {
                    if (mBuffer1.Count < mBufferCapacity)
                    {
                        mUpdateUnknownValue += mInterval;
                        mBuffer1.Add(new Point(mUpdateUnknownValue, y));
                    }
                    else if (BufferFullEvent != null)
                    {
                        BufferFullEvent(this);
                    }
                }
            }
            else
            {
                lock (mBuffer2)
                {
                    if (mBuffer2.Count < mBufferCapacity)
                    {
                        mUpdateUnknownValue += mInterval;
                        mBuffer2.Add(new Point(mUpdateUnknownValue, y));
                    }
                    else if (BufferFullEvent != null)
                    {
                        BufferFullEvent(this);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddYValue with the running value as the y coordinate. It shares the same
        /// counter, so mixing both calls interleaves one sequence across x and y.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddXValue(double x)
        {
            if (mIsBuffer1Active)
            {
                lock (mBuffer1)
                {
                    if (mBuffer1.Count < mBufferCapacity)
                    {
                        mUpdateUnknownValue += mInterval;
                        mBuffer1.Add(new Point(x, mUpdateUnknownValue));
                    }
                    else if (BufferFullEvent != null)
                    {
                        BufferFullEvent(this);
                    }
                }
            }
            else
            {
                lock (mBuffer2)
                {
                    if (mBuffer2.Count < mBufferCapacity)
                    {
                        mUpdateUnknownValue += mInterval;
                        mBuffer2.Add(new Point(x, mUpdateUnknownValue));
                    }
                    else if (BufferFullEvent != null)
                    {
                        BufferFullEvent(this);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike DualBuffer, the active list is handed over and replaced by a new one, so the
        /// caller owns the returned list and later writes never reach it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool RequestValues(out List<Point> points)
        {
            if (mIsBuffer1Active)
            {
                mIsBuffer1Active = false;
                lock (mBuffer1)
                {
                    points = mBuffer1;

                    mBuffer1 = new List<Point>(mBufferCapacity);
                }
            }
            else
            {
                mIsBuffer1Active = true;
                lock (mBuffer2)
                {
                    points = mBuffer2;

                    mBuffer2 = new List<Point>();
                }
            }
            // Returns false for an empty list, but the list is still handed over and the active
            // side still flips.
            return points.Count > 0;
        }

        public void Reset()
        {
            mUpdateUnknownValue = 0.0;
        }

        /// <summary>
        /// The next generated point gets this value plus Interval: 10.0 with Interval 1.0 gives
        /// 11.0.
        /// </summary>
        public void SetUnknownValue(double nextUnknownValue)
        {
            mUpdateUnknownValue = nextUnknownValue;
        }
    }
}
