using System;
using System.Linq;
using System.Collections.Generic;
using ObdaFen.Core.Messages;
using ObdaFen.Core.Utility;

namespace ObdaFen.Core.Collections
{
    /// <summary>
    /// A class responsible for queueing the MotoSimSimulation control messages in a periodic way
    /// </summary>
    public class SimulationControlQueue
    {
        #region Fields

        /// <summary>
        /// The internal collection containing all control messages added to the simulation control queue
        /// </summary>
        List<MotoSimSimulationMessage> mMessages = new List<MotoSimSimulationMessage>(10);
        /// <summary>
        /// The results that match the current simulation interval 
        /// </summary>
        Queue<MotoSimSimulationMessage> mQueueMessages = new Queue<MotoSimSimulationMessage>(10);
        /// <summary>
        /// The interval with which the control messages are queued
        /// </summary>
        uint mInterval = 5;
        /// <summary>
        /// The current counter value
        /// </summary>
        uint mCounter = 0;
        /// <summary>
        /// The mode how control messages are queued 
        /// </summary>
        bool mAutoSetInterval = true;
        /// <summary>
        /// The current matched message counter
        /// </summary>
        int mMatchedCounter = 0;
        /// <summary>
        /// Delegate for the optimized version of <see cref="GetNext(out MotoSimSimulationMessage)"/>
        /// </summary>
        OptimizedGetNext mGetNext;
        /// <summary>
        /// Delegate for the optimized version of <see cref="GetNextAndAutoRefresh(out MotoSimSimulationMessage)"/>
        /// </summary>
        OptimizedGetNext mGetNextAutoRefresh;
        /// <summary>
        /// The minimum interval
        /// </summary>
        public const uint MINIMUM_SUPPORTED_INTERVAL = 1;
        #endregion //Fields
        #region Methods

        #region Construction

        /// <summary>
        /// Initializes a new instance of <see cref="SimulationControlQueue"/> with the specified interval
        /// </summary>
        /// <param name="interval">The simulation control queue interval</param>
        public SimulationControlQueue(int interval)
        {
            //set the interval
            Interval = interval;
            //trigger the optimized control queue
            Reset();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SimulationControlQueue"/> with the specified interval
        /// </summary>
        /// <param name="interval">The simulation control queue interval</param>
        public SimulationControlQueue(uint interval)
        {
            //at least 1 millisecond must be supported
            mInterval = Math.Max(interval, MINIMUM_SUPPORTED_INTERVAL);
            //trigger the optimized control queue
            Reset();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="SimulationControlQueue"/> with a default interval of 5 milliseconds
        /// </summary>
        /// <param name="messages">The simulation control messages to add to the queue</param>
        /// <param name="interval">The simulation control queue interval, 5 ms default</param>
        public SimulationControlQueue(IEnumerable<MotoSimSimulationMessage> messages, int interval = 5) : this(interval)
        {
            //add messages to the queue
            if (messages != null)
                this.mMessages.AddRange(messages);
            //update the optimized control queue
            Reset();
        }

        #endregion //Contructors

        #region Queue Management

        /// <summary>
        /// Adds a simulation control message to the queue
        /// </summary>
        /// <param name="msg">A simulation control message</param>
        public void AddMessage(MotoSimSimulationMessage msg)
        {
            //add any value that's non null
            if (msg != null && !mMessages.Contains(msg))
            {
                // Duplicates by equality are refused, so each message is handed out at most once
                // per tick by the matched path.
                mMessages.Add(msg);
                //update the optimized control queue
                Reset();
            }
        }

        /// <summary>
        /// Removes the specified simulation control message from the queue
        /// </summary>
        /// <param name="msg">A simulation control message</param>
        public bool RemoveMessage(MotoSimSimulationMessage msg)
        {
            // False is returned for null or for a message that was not in the list; Reset runs
            // even when nothing was removed.
            var result = false;

            //internal list does not allow duplicate entries
            if (msg != null)
            {
                result = this.mMessages.Remove(msg);
                //update the optimized control queue
                Reset();
            }

            return result;
        }

        #endregion //Queue Management

        #region Queue Information

        /// <summary>
        /// Returns a value whether a simulation control message was scheduled for queuing or not
        /// </summary>
        /// <param name="msg">The simulation control message to check</param>
        /// <returns>True, if the simulation control message was scheduled, otherwise false</returns>
        public bool IsMessageScheduled(MotoSimSimulationMessage msg)
        {
            if (msg != null)
            {
                // When every message interval equals the queue tick, all messages fire every tick
                // and the pending queue is left empty, so the full list is checked instead.
                if (mMessages.FindAll((mg) => mg.Interval == mInterval).Count == this.Count)
                {
                    return mMessages.Contains(msg);
                }
                else
                {
                    // In the mixed case only messages still waiting in the current tick count as
                    // scheduled; ones already taken by GetNext do not.
                    return mQueueMessages.Contains(msg);
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Returns a value whether the specified simulation control message exist in the internal collection
        /// </summary>
        /// <param name="msg">The simulation control message to check</param>
        /// <returns>True, if the simulation control message exist, otherwise false</returns>
        public bool ContainsMessage(MotoSimSimulationMessage msg)
        {
            // Equality-based lookup over all registered messages, independent of the current tick.
            return msg != null && mMessages.Contains(msg);
        }

        /// <summary>
        /// Returns true, if the specified message type is contained in the simulation control queue
        /// </summary>
        /// <typeparam name="T">The message type expected</typeparam>
        /// <returns>True if the message type is part of the queue, false otherwise</returns>
        public bool ContainsMessagesOfType<T>()
        {
            //search for all messages of type T in the SimulationControlQueue
            var msgs = from message in mMessages.OfType<T>() select message;

            // OfType skips messages that are not T, so an empty queue gives false.
            return msgs.ToList().Count > 0;
        }

        /// <summary>
        /// Returns all messages of the specified type as T
        /// </summary>
        /// <typeparam name="T">The message type expected</typeparam>
        /// <returns>All messages of the specified type, can empty</returns>
        public List<T> MessagesOfType<T>()
        {
            //search for all messages of type T in the SimulationControlQueue
            var msgs = from message in mMessages.OfType<T>() select message;

            return msgs.ToList<T>();
        }

        /// <summary>
        /// Returns all xcp messages of the queue, filtered on the CAN transport layer.
        /// </summary>
        /// <returns>All xcp messages, empty if none was found</returns>
        public List<MotoSimSimulationMessage> MessagesOfTypeXCPOnCAN()
        {
            // Only the two XCP-on-CAN message kinds are collected; list order follows registration
            // order.
            var list = new List<MotoSimSimulationMessage>();

            //search for all xcp messages for fire-and-forget and download transactions only
            foreach (var message in this.mMessages)
            {
                if (message is MotoSimSimulationXCPOnCANCharacteristicMessage ||
                    message is MotoSimSimulationXCPOnCANMeasurementMessage)
                {
                    list.Add(message);
                }
            }

            return list;    
        }

        /// <summary>
        /// Clears the simulation control queue containing all scheduled messages
        /// </summary>
        public void Clear()
        {
            // The counters and delegates are left as they were; with no messages the matched path
            // returns nothing, and the mixed path refills only on Refresh.
            mMessages.Clear();
            mQueueMessages.Clear();
        }
        #endregion //Queue Information

        #region Queue Operations

        /// <summary>
        /// Resets the simulation control queue to register message changes
        /// </summary>
        public void Reset()
        {
            //message interval matches? pre-calculate the matches then
            if (AutoSetInterval)
                SetInterval();

            //reset the counter and 
            mCounter = 0;
            // Both position counters restart so the next GetNext begins with the first message of
            // tick 0.
            mMatchedCounter = 0;
            // Cleared here so the matched path never serves stale queue entries.
            mQueueMessages.Clear();

            //message interval matches queue interval - trigger optimized version
            if (mMessages.FindAll((msg) => msg.Interval == mInterval).Count == Count)
            {
                //delegate to the optimized when intervals match
                mGetNext = new OptimizedGetNext(GetNextMatchedIntervals);
                // Both paths are picked together so GetNext and GetNextAndAutoRefresh always
                // follow the same mode.
                mGetNextAutoRefresh = new OptimizedGetNext(GetNextMatchedIntervalsAutoRefresh);
            }
            else
            {
                //delegate to the optimized when intervals differ 
                mGetNext = new OptimizedGetNext(GetNextDifferentIntervals);
                // Tick 0 is divisible by every interval, so every message is queued for the first
                // tick.
                mGetNextAutoRefresh = new OptimizedGetNext(GetNextDifferentIntervalsAutoRefresh);

                //collection of messages to queue for difference cases                
                for (int i = 0; i < mMessages.Count; i++)
                {
                    // Registration order is kept as the order in which messages leave the queue.
                    mQueueMessages.Enqueue(mMessages[i]);
                }
            }
        }

        /// <summary>
        /// Gets the next simulation control message based on the current interval
        /// </summary>
        /// <param name="msg">The control message to return</param>
        /// <returns>True, if a simulation control message was found for the current interval, false otherwise</returns>
        public bool GetNext(out MotoSimSimulationMessage msg)
        {
            //determine next message(s) by selecting optimized version
            //if possible
            return mGetNext(out msg);
        }

        /// <summary>
        /// Gets the next simulation control message and auto-refreshes itself if needed
        /// </summary>
        /// <param name="msg">The simulation control message to retrieve</param>
        /// <returns>True, if a simulation control message is found, false otherwise</returns>
        public bool GetNextAndAutoRefresh(out MotoSimSimulationMessage msg)
        {
            //determine next message(s) by selecting optimized version
            //if possible
            return mGetNextAutoRefresh(out msg);
        }

        /// <summary>
        /// Determines messages for queue transmission in the next time slice
        /// </summary>
        public void Refresh()
        {
            //reset the message counter for the next interval
            mMatchedCounter = 0;
            //update the interval counter by the queue interval
            mCounter += mInterval;
            // Anything not taken in the previous tick is dropped, not carried over.
            mQueueMessages.Clear();

            //sorted messages based on the current interval
            for (int i = 0; i < mMessages.Count; i++)
            {
                //simulation queue contains only messages that match the current interval
                if (mCounter % mMessages[i].Interval == 0)
                {
                    // With a tick of 5 and intervals 10 and 15, the 10 ms message fires at 10, 20,
                    // 30 and the 15 ms one at 15, 30; at 5 and 25 neither fires. An interval of 0
                    // would divide by zero.
                    mQueueMessages.Enqueue(mMessages[i]);
                }
            }
        }
        #endregion //Queue Operations

        #region Private Methods

        /// <summary>
        /// Updates properties of active messages
        /// </summary>
        public void UpdateActiveMessageProperties()
        {
            // Raises change notifications for every registered message, not only those in the
            // current tick.
            for (int i = 0; i < mMessages.Count; i++)
            {
                // The property names are passed as strings and must match the message's property
                // names exactly.
                mMessages[i].UpdateProperty("Progress");
                mMessages[i].UpdateProperty("Current");
            }
        }

        /// <summary>
        /// Automatically sets the queue interval and time tick increment
        /// </summary>
        void SetInterval()
        {
            //numeric value of the greatest common denominator common for all messages
            int commonDeminator;
            //collection of interval in use
            List<int> intervalList = new List<int>();

            //add the interval of the queued messages 
            foreach (var message in mMessages)
            {
                // The list order follows mMessages; an empty list is handed to the divisor helper
                // as it is.
                intervalList.Add(message.Interval);
            }


            //determine the correct simulation control queue interval based on the 
            // greatest common denominator
            if (Utility.Utility.GreatestCommonDenominator(intervalList,out commonDeminator))
            {
                // If the helper reports failure the previous interval is kept; the setter clamps
                // the result to at least 1.
                Interval = commonDeminator;
            }
        }

        /// <summary>
        /// Prototype for queue methods
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        delegate bool OptimizedGetNext(out MotoSimSimulationMessage msg);

        /// <summary>
        /// Returns all matched interval messages for the current loop
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool GetNextMatchedIntervals(out MotoSimSimulationMessage msg)
        {
            //optimized version, take all message intervals
            //match the queue interval, no need to test every
            //interval, since we know that they match
            if (this.mMatchedCounter < this.Count)
            {
                // Every message matches every tick, so the counter simply walks the list once per
                // tick.
                msg = this.mMessages[mMatchedCounter++];
                return true;
            }
            else
            {
                // Without auto-refresh the counter stays at the end, so later calls keep returning
                // false until Refresh or Reset.
                msg = null;
                return false;
            }
        }

        /// <summary>
        /// Returns all matched interval messages for the current loop 
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool GetNextMatchedIntervalsAutoRefresh(out MotoSimSimulationMessage msg)
        {
            //optimized version, take all message intervals
            //match the queue interval, no need to test every
            //interval, since we know that they match
            if (this.mMatchedCounter < this.Count)
            {
                // Same walk as GetNextMatchedIntervals; Refresh is not needed because every
                // message fires each tick.
                msg = this.mMessages[mMatchedCounter++];
                return true;
            }
            else
            {
                //then reset the counter to the first message again
                this.mMatchedCounter = 0;
                // The false return marks the end of one tick; the counter was reset just above so
                // the next call starts the next tick.
                msg = null;
                return false;
            }
        }

        /// <summary>
        /// Returns all different interval messages on each call of <see cref="GetNext(out MotoSimSimulationMessage)"/> if available
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool GetNextDifferentIntervals(out MotoSimSimulationMessage msg)
        {
            //only return the next messages for queueing if available
            if (this.IsMessagePending)
            {
                // Messages leave in the order Refresh or Reset queued them.
                msg = mQueueMessages.Dequeue();
                return true;
            }
            else
            {
                // Returns false until Refresh is called by the caller to move to the next tick.
                msg = null;
                return false;
            }
        }

        /// <summary>
        /// Returns all different interval messages on each call of <see cref="GetNext(out MotoSimSimulationMessage)"/> if available
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool GetNextDifferentIntervalsAutoRefresh(out MotoSimSimulationMessage msg)
        {
            //only return the next messages for queueing if available
            if (this.IsMessagePending)
            {
                // Dequeued messages are gone for this tick; a second pass in the same tick returns
                // nothing.
                msg = mQueueMessages.Dequeue();
                return true;
            }
            else
            {
                //auto-refresh queue when needed
                this.Refresh();
                // The false return ends this tick even though Refresh may have queued messages for
                // the next one; the next call returns them.
                msg = null;
                return false;
            }
        }
        #endregion //Private Methods 
        #region Properties
        /// <summary>
        /// Returns the current queue count (number of messages)
        /// </summary>
        public int Count
        {
            // Counts registered messages, not the ones pending in the current tick.
            get{return mMessages.Count;}
        }

        /// <summary>
        /// Returns whether a message is pending or not in the current simulation loop
        /// </summary>
        public bool IsMessagePending
        {
            // Only meaningful in the mixed path; in the matched path the queue stays empty.
            get { return this.mQueueMessages.Count > 0; }
        }

        /// <summary>
        /// The simulation interval in milliseconds, default is 5 milliseconds
        /// </summary>
        public int Interval
        {
            // The cast back is exact because the setter never stores more than int.MaxValue.
            get { return (int)mInterval; }
            // Values below 1, including negatives, are stored as 1 so the tick never becomes zero.
            set
            {
                //only in specific intervals
                //we will only support the minimum interval
                mInterval = (uint)Math.Max(value, SimulationControlQueue.MINIMUM_SUPPORTED_INTERVAL);
            }
        }

        /// <summary>
        /// True, if the control queue interval should be automatically set based on the 
        /// contained messages, using the greatest common denominator. If false, you have to set 
        /// the <see cref="Interval"/> property manually
        /// </summary>
        public bool AutoSetInterval
        {
            // Turning the flag on recomputes the tick at once but does not call Reset, so the
            // chosen GetNext path and counters are unchanged until then.
            get { return mAutoSetInterval; }
            set
            {
                mAutoSetInterval = value;

                // Turning the flag off keeps the current interval as it is.
                if (mAutoSetInterval)
                    this.SetInterval();
            }
        }
        #endregion //Properties

        #endregion //Methods
    }
}
