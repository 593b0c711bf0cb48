/*
 * Holds network connection counters that are pushed in as totals through Update and exposed as
 * change-notifying properties for binding. Update derives received and transmitted byte rates from
 * the difference between the new totals and the previous ones, divided by the time since the last
 * Update or Reset. The rates are therefore only meaningful when the totals are cumulative. All
 * setters are private, so Update and Reset are the only ways to change the values.
 */
using System;
using System.ComponentModel;
namespace ObdaFen.Core.Network
{
    public class NetConnectionStatistics : INotifyPropertyChanged
    {
        private bool mNetConnectionStatus;
        public bool ConnectionStatus
        {
            get
            {
                return this.mNetConnectionStatus;
            }
            private set
            {
                mNetConnectionStatus = value;
                UpdateProperty("ConnectionStatus");
            }
        }

        private int mNumberOfReceivedFrames;
        public int NumberOfReceivedFrames
        {
            get
            {
                return mNumberOfReceivedFrames;
            }
            private set
            {
                mNumberOfReceivedFrames = value;
                UpdateProperty("NumberOfReceivedFrames");
            }
        }

        private int mNumberOfReceivedBytes;
        public int NumberOfReceivedBytes
        {
            get
            {
                return mNumberOfReceivedBytes;
            }
            private set
            {
                mNumberOfReceivedBytes = value;
                UpdateProperty("NumberOfReceivedBytes");
            }
        }

        private int mNumberOfTransmittedFrames;
        public int NumberOfTransmittedFrames
        {
            get
            {
                return mNumberOfTransmittedFrames;
            }
            private set
            {
                mNumberOfTransmittedFrames = value;
                UpdateProperty("NumberOfTransmittedFrames");
            }
        }
        private int mNumberOfTransmittedBytes;
        public int NumberOfTransmittedBytes
        {
            get
            {
                return mNumberOfTransmittedBytes;
            }
            private set
            {
                mNumberOfTransmittedBytes = value;
                UpdateProperty("NumberOfTransmittedBytes");
            }
        }

        private int mReceivedBytesPerSec;
        public int ReceivedBytesPerSec
        {
            get
            {
                return mReceivedBytesPerSec;
            }
            private set
            {
                mReceivedBytesPerSec = value;
                UpdateProperty("ReceivedBytesPerSec");
            }
        }
        private int mTransmittedBytesPerSec;
        public int TransmittedBytesPerSec
        {
            get
            {
                return mTransmittedBytesPerSec;
            }
            private set
            {
                mTransmittedBytesPerSec = value;
                UpdateProperty("TransmittedBytesPerSec");
            }
        }
        private int mMaxQueueDepth;
        public int MaxQueueDepth
        {
            get
            {
                return mMaxQueueDepth;
            }
            private set
            {
                mMaxQueueDepth = value;
                UpdateProperty("MaxQueueDepth");
            }
        }

        private DateTime mLastUpdateTime;
        public DateTime LastUpdateTime
        {
            get
            {
                return mLastUpdateTime;
            }
            private set
            {
                mLastUpdateTime = value;
                UpdateProperty("LastUpdateTime");
            }
        }

        /// <summary>
        /// Starts the rate timer at construction by setting the field directly, which raises no
        /// PropertyChanged; all counters start at zero.
        /// </summary>
        public NetConnectionStatistics()
        {
            mLastUpdateTime = DateTime.Now;
        }

        public void Update(bool connectionStatus, int numReceivedFrames, int numTransmittedFrames,
                           int numReceivedBytes, int numTransmittedBytes, int maxQueueDepth)
        {
            // The previous byte totals must be captured before the setters below overwrite them,
            // or every rate would come out as zero.
            int oldReceivedBytes = mNumberOfReceivedBytes;
            int oldTransmittedBytes = mNumberOfTransmittedBytes;

            // Each setter raises its own PropertyChanged, so a handler running mid-update can see
            // new counters alongside the old rates.
            ConnectionStatus = connectionStatus;
            NumberOfReceivedFrames = numReceivedFrames;
            NumberOfReceivedBytes = numReceivedBytes;
            NumberOfTransmittedBytes = numTransmittedBytes;
            NumberOfTransmittedFrames = numTransmittedFrames;
            MaxQueueDepth = maxQueueDepth;

            // Elapsed time is measured from the previous update, and the timestamp is then moved
            // forward for the next call.
            TimeSpan deltaTime = DateTime.Now.Subtract(mLastUpdateTime);
            LastUpdateTime = DateTime.Now;

            if (deltaTime > TimeSpan.Zero)
            {
                // Rate = byte difference / elapsed seconds, truncated to int: going from 1000 to
                // 3000 bytes over 0.5 s gives 4000. A new total smaller than the old one gives a
                // negative rate.
                ReceivedBytesPerSec = (int)((numReceivedBytes - oldReceivedBytes) / deltaTime.TotalSeconds);
                TransmittedBytesPerSec = (int)((numTransmittedBytes - oldTransmittedBytes) / deltaTime.TotalSeconds);
            }
            else
            {
                // A zero or negative elapsed time, such as two calls within the clock's resolution
                // or a clock moved backwards, reports 0 instead of dividing.
                ReceivedBytesPerSec = 0;
                TransmittedBytesPerSec = 0;
            }
        }

        public void Reset()
        {

            // Restarting the timestamp makes the next Update measure elapsed time from this reset;
            // with byte totals at 0, the next rate is the new total divided by that time.
            LastUpdateTime = DateTime.Now;
            ConnectionStatus = false;
            NumberOfReceivedBytes = 0;
            NumberOfReceivedFrames = 0;
            NumberOfTransmittedBytes = 0;
            NumberOfTransmittedFrames = 0;
            ReceivedBytesPerSec = 0;
            TransmittedBytesPerSec = 0;
            MaxQueueDepth = 0;

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event on the calling thread, and only when a handler is attached.
        /// </summary>
        private void UpdateProperty(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        
    }
}
