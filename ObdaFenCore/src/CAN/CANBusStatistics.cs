/*
 * Holds a snapshot of CAN bus counters and status flags and notifies data-bound listeners when it
 * changes. Update copies the counters from a canlib bus statistics structure, turns single bits of
 * a flags word into booleans and stores the driver status as upper-case text. Reset returns every
 * value to zero, false and "Unknown". Both methods assign all fields first and only then raise
 * PropertyChanged once per property, so any handler reads the complete new snapshot. Update and
 * Reset are the only writers; every property only reads its field.
 */
using canlibCLSNET;
using System;
using System.ComponentModel;

namespace ObdaFen.Core.CAN
{
    public class CANBusStatistics : INotifyPropertyChanged
    {
        private uint mExtendedFrames;
        public uint ExtendedFrames { get { return mExtendedFrames; } }
        private uint mStandardFrames;
        public uint StandardFrames { get { return mStandardFrames; } }
        private uint mErrorFrames;
        public uint ErrorFrames { get { return mErrorFrames; } }
        private uint mExtendedRemoteFrames;
        public uint ExtendedRemoteFrames { get { return mExtendedRemoteFrames; } }
        private uint mStandardRemoteFrames;
        public uint StandardRemoteFrames { get { return mStandardRemoteFrames; } }
        private uint mOverruns;
        public uint Overruns { get { return mOverruns; } }
        // Integer percentage of bus load.
        private int mBusLoad;
        public int BusLoad { get { return mBusLoad; } }

        private bool mErrorPassive;
        public bool ErrorPassive { get { return mErrorPassive; } }
        private bool mSoftwareOverrun;
        public bool SoftwareOverrun { get { return mSoftwareOverrun; } }
        private bool mHardwareOverrun;
        public bool HardwareOverrun { get { return mHardwareOverrun; } }
        private bool mBusOff;
        public bool BusOff { get { return mBusOff; } }
        private bool mTxError;
        public bool TransmitError { get { return mTxError; } }
        private bool mRxError;
        public bool ReceiveError { get { return mRxError; } }

        /// <summary>
        /// Starts as "Unknown"; after an Update it holds the canlib status enum name in upper case,
        /// so a name like Abc becomes "ABC".
        /// </summary>
        private string mDriverStatus;
        public string DriverStatus { get { return mDriverStatus; } }

        public CANBusStatistics()
        {
            // String.IsInterned returns the pooled instance of the "Unknown" literal, which the
            // literal itself placed in the pool, so the status reads "Unknown" until the first
            // Update.
            mDriverStatus = String.IsInterned("Unknown");
        }

        /// <summary>
        /// Expects the structure, status and flag word read from the same channel at the same time;
        /// flags is tested as a bit mask, so several of the booleans can be true at once.
        /// </summary>
        public void Update(Canlib.canBusStatistics stats, Canlib.canStatus status, long flags)
        {
            mExtendedFrames = stats.extData;
            mStandardFrames = stats.stdData;
            mErrorFrames = stats.errFrame;
            mExtendedRemoteFrames = stats.extRemote;
            mStandardRemoteFrames = stats.stdRemote;
            mOverruns = stats.overruns;
            // Integer division truncates: a raw busLoad of 4567 gives 45, and any value below 100
            // gives 0.
            mBusLoad = (int)(stats.busLoad / 100);
            // Each boolean tests one bit of flags: 0x0001 sets ErrorPassive, 0x0002 BusOff, 0x0080
            // TransmitError, 0x0100 ReceiveError, 0x0200 HardwareOverrun and 0x0400
            // SoftwareOverrun; all other bits are ignored.
            mErrorPassive = (flags & 0x0001L) != 0 ? true : false;
            mSoftwareOverrun = (flags & 0x0400L) != 0 ? true : false;
            mHardwareOverrun = (flags & 0x0200L) != 0 ? true : false;
            mBusOff = (flags & 0x0002L) != 0 ? true : false;
            mTxError = (flags & 0x0080L) != 0 ? true : false;
            mRxError = (flags & 0x0100L) != 0 ? true : false;
            mDriverStatus = status.ToString().ToUpperInvariant();

            // Send property updated events
            UpdateProperty("ExtendedFrames");
            UpdateProperty("StandardFrames");
            UpdateProperty("ErrorFrames");
            UpdateProperty("ExtendedRemoteFrames");
            UpdateProperty("StandardRemoteFrames");
            UpdateProperty("Overruns");
            UpdateProperty("BusLoad");
            UpdateProperty("ErrorPassive");
            UpdateProperty("SoftwareOverrun");
            UpdateProperty("HardwareOverrun");
            UpdateProperty("BusOff");
            UpdateProperty("TransmitError");
            UpdateProperty("ReceiveError");
            UpdateProperty("DriverStatus");
        }

        /// <summary>
        /// Puts every value back to its constructed state and raises the same fourteen
        /// notifications, so bound views show zeros; it only rewrites fields and touches no
        /// channel.
        /// </summary>
        public void Reset()
        {
            mExtendedFrames = 0;
            mStandardFrames = 0;
            mErrorFrames = 0;
            mExtendedRemoteFrames = 0;
            mStandardRemoteFrames = 0;
            mOverruns = 0;
            mBusLoad = 0;
            mErrorPassive = false;
            mSoftwareOverrun = false;
            mHardwareOverrun = false;
            mBusOff = false;
            mTxError = false;
            mRxError = false;
            mDriverStatus = String.IsInterned("Unknown");

            // Raise Events
            UpdateProperty("ExtendedFrames");
            UpdateProperty("StandardFrames");
            UpdateProperty("ErrorFrames");
            UpdateProperty("ExtendedRemoteFrames");
            UpdateProperty("StandardRemoteFrames");
            UpdateProperty("Overruns");
            UpdateProperty("BusLoad");
            UpdateProperty("ErrorPassive");
            UpdateProperty("SoftwareOverrun");
            UpdateProperty("HardwareOverrun");
            UpdateProperty("BusOff");
            UpdateProperty("TransmitError");
            UpdateProperty("ReceiveError");
            UpdateProperty("DriverStatus");
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged synchronously on the caller's thread, and only when a handler is
        /// attached; it fires even when the value did not change.
        /// </summary>
        private void UpdateProperty(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
