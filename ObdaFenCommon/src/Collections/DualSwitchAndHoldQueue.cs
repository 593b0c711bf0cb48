/*
 * Double-buffered queue of matching Tx and Ty pairs. Producers enqueue into whichever pair of
 * queues is active. A consumer calls SwitchQueueAndHold so that new items go to the other pair,
 * then EmptyHoldQueue to read the held pair, then ClearHoldQueue to empty it.
 */
namespace ObdaFen.Common.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DualSwitchAndHoldQueue<Tx, Ty>
    {
        /// <summary>
        /// The two pairs map onto the bool mActiveQueue, so switching pairs is a single negation.
        /// </summary>
        private const bool QUEUE1 = false;

        private const bool QUEUE2 = true;

        private bool mActiveQueue;

        private object mSyncRoot;

        private Queue<Tx> mX1;

        private Queue<Ty> mY1;

        private Queue<Tx> mX2;

        private Queue<Ty> mY2;

        public object SyncRoot
        {
            get
            {
                return mSyncRoot;
            }
        }

        public Int32 Count
        {
            get
            {
                // Counts only the active pair, not the one on hold.
                return mActiveQueue == QUEUE1 ? mX1.Count : mX2.Count;
            }
        }

        private Boolean IsQueue1OnHold
        {
            get
            {
                // True when pair 2 is active, meaning pair 1 is the pair to drain.
                return mActiveQueue != QUEUE1;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Unlike Count, this checks both pairs.
                return mX1.Count == 0 && mX2.Count == 0;
            }
        }

        public DualSwitchAndHoldQueue()
        {
            mSyncRoot = new object();

            mActiveQueue = QUEUE1;

            mX1 = new Queue<Tx>();
            mX2 = new Queue<Tx>();
            mY1 = new Queue<Ty>();
            mY2 = new Queue<Ty>();
        }

        public void Enqueue(Tx x, Ty y)
        {
            lock (mSyncRoot)
            {
                // X and Y are always added to the same pair together, so within a pair the two
                // lengths stay equal.
                if (mActiveQueue == QUEUE1)
                {
                    mX1.Enqueue(x);
                    mY1.Enqueue(y);
                }
                else
                {
                    mX2.Enqueue(x);
                    mY2.Enqueue(y);
                }
            }
        }

        public void SwitchQueueAndHold()
        {
            lock (mSyncRoot)
            {
                mActiveQueue = !mActiveQueue;
            }
        }

        public Boolean EmptyHoldQueue(out IEnumerable<Tx> xValues, out IEnumerable<Ty> yValues)
        {
            if (IsQueue1OnHold)
            {
                // Hands out the live queues, not copies; their contents remain until
                // ClearHoldQueue is called.
                xValues = mX1;
                yValues = mY1;
            }
            else
            {
                xValues = mX2;
                yValues = mY2;
            }

            // True only for a non-empty held pair with equal halves, e.g. 3 X and 3 Y values gives
            // true, while 0 and 0 gives false.
            return xValues.Count() > 0 && xValues.Count() == yValues.Count();
        }

        public void ClearHoldQueue()
        {
            if (IsQueue1OnHold)
            {
                mX1.Clear();
                mY1.Clear();
            }
            else
            {
                mX2.Clear();
                mY2.Clear();
            }
        }

        public void Reset()
        {
            lock (mSyncRoot)
            {
                // Clears both pairs but leaves the active pair unchanged.
                mX1.Clear();
                mY1.Clear();
                mX2.Clear();
                mY2.Clear();
            }
        }
    }
}
