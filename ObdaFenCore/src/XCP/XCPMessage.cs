using System;
using System.Collections.Generic;
using System.ComponentModel;
using ObdaFen.Common.Collections;
using ObdaFen.Common.Interfaces;
using ObdaFen.Core.Interfaces;
using ObdaFen.Core.Messages;
using ObdaFen.Core.XCP.CAN;
using ObdaFen.Core.XCP.Interfaces;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Base of every XCP variable message: one A2L variable read or written through an XCP driver,
    /// with its DAQ list placement, logged series and the binding members the views use.
    /// </summary>
    public abstract class XCPMessage : IMotoSimControlBindable, IVisualization<double, double>
    {
        protected IXCPDriver mDriverReference;
        protected int mInterval;
        protected int mAddressOffset;
        protected bool mIsEnabled = true;
        protected bool mViewOnly;
        protected int? mFifoSize;
        protected DynamicDAQList mDAQList;
        protected DAQPayloadData mDAQPayloadData;
        protected ValueDescription mSupportedValueDescription = ValueDescription.Scalar;
        protected List<KeyValuePair<double, double>> m2DVector = new List<KeyValuePair<double, double>>();
        protected List<double> m1DVector = new List<double>();
        protected DualSwitchAndHoldQueue<double, double> mVisualizationQueue = new DualSwitchAndHoldQueue<double, double>();
        protected bool mBusyUpdatingVisualization;
        protected TimestampUnit mTimestampUnit = TimestampUnit.Millisecond;
        private readonly List<XCPDataPacket> mDataPackets = new List<XCPDataPacket>();
        private KeyValuePair<int, string> mEnumeration;
        private BindableMessageMode mMode;
        private string mDisplayName;

        public abstract event Action<double, double> PushUpdate;
        public abstract event Action<IEnumerable<double>, IEnumerable<double>> PushEnumerableUpdate;
        public abstract event Action<IEnumerable<KeyValuePair<double, double>>> PushVectorUpdate;
        public event EventHandler<EventArgs> Cleared;
        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<XCPCommandErrorEventArgs> UploadFailed;
        public event Action DownloadSuccess;
        public event Action<XCPCommandErrorEventArgs> DownloadFailed;

        /// <summary>Raised by StartLog before logging (re)starts.</summary>
        public event Action LogStart;

        protected XCPMessage(IXCPDriver driver, int interval)
        {
            mDriverReference = driver;
            mInterval = interval;
        }

        public IXCPDriver Driver { get { return mDriverReference; } }

        /// <summary>Offset added to the variable's address, e.g. for one element of an array.</summary>
        public int AddressOffset { get { return mAddressOffset; } }

        public List<KeyValuePair<double, double>> Vector2D { get { return m2DVector; } }
        public List<double> Vector1D { get { return m1DVector; } }
        public bool HasValues { get { return m2DVector.Count > 0; } }

        /// <summary>The newest logged value, NaN while none is logged.</summary>
        public double RecentValue { get { return m2DVector.Count > 0 ? m2DVector[m2DVector.Count - 1].Value : double.NaN; } }

        /// <summary>Upload packets of a value longer than one response, kept until the rest arrives.</summary>
        protected List<XCPDataPacket> DataPackets { get { return mDataPackets; } }
        protected bool IsDataPacketPending { get { return mDataPackets.Count > 0; } }

        public abstract int Interval { get; set; }
        public abstract int Count { get; }
        public abstract bool IsLittleEndian { get; }
        public abstract bool IsAccessible { get; }
        public abstract int Address { get; }
        public abstract int AddressExtension { get; }
        public abstract int BitOffset { get; }
        public abstract int NumberOfDataElements { get; }
        public abstract KeyValuePair<double, double> this[int index] { get; }
        public abstract DataType DataType { get; }
        public abstract MatrixDim Dimensions { get; }
        public abstract string UniqueId { get; }
        public abstract ControlBindingDirection Direction { get; }
        public abstract string FullName { get; }
        public abstract string Name { get; }
        public abstract ValueDescription ValueDescription { get; set; }

        protected virtual KeyValuePair<int, string> Enumeration
        {
            get { return mEnumeration; }
            set { mEnumeration = value; }
        }

        /// <summary>Name shown to the user; the variable name unless one was given.</summary>
        public string DisplayName
        {
            get { return mDisplayName ?? Name; }
            set { mDisplayName = value; UpdateProperty("DisplayName"); }
        }

        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set { mIsEnabled = value; UpdateProperty("IsEnabled"); }
        }

        public bool ViewOnly
        {
            get { return mViewOnly; }
            set { mViewOnly = value; UpdateProperty("ViewOnly"); }
        }

        public int? FifoSize
        {
            get { return mFifoSize; }
            set { mFifoSize = value; UpdateProperty("FifoSize"); }
        }

        public BindableMessageMode Mode
        {
            get { return mMode; }
            set { mMode = value; UpdateProperty("Mode"); }
        }

        public DAQPayloadData DAQPayload
        {
            get { return mDAQPayloadData; }
            set { mDAQPayloadData = value; }
        }

        /// <summary>The DAQ list this message is placed in.</summary>
        public virtual DynamicDAQList DAQList
        {
            get { return mDAQList; }
            set { mDAQList = value; UpdateAllProperties(); }
        }

        /// <summary>The DAQ lists of the driver this message may be placed in.</summary>
        public virtual IEnumerable<DynamicDAQList> DaqLists
        {
            get { return mDriverReference.DaqLists; }
        }

        public abstract bool AddValue(long time, double value);
        public abstract bool AddValue(KeyValuePair<long, double> value);
        public abstract bool InterpretBytes(byte[] values, int index, out double result, bool reverseBytes = false);
        public abstract bool Convert(double value, out double result);
        public abstract bool Convert(int value, out string result);
        public abstract void EnqueueUploadPacket(XCPDataPacket packet);
        public abstract void EnqueueDAQPacket(long timestamp, byte[] payload, bool reverseBytes = false);
        public abstract void ChangeLogUnits(TimestampUnit unit, int interval);
        public abstract bool GetSampleTime(out double hz);
        public abstract bool GetValue(ValueDescription type, out object value);
        public abstract bool GetValue(out List<KeyValuePair<double, double>> value);
        public abstract bool GetValue(out List<double> value);
        public abstract bool GetValue(out string value);
        public abstract bool GetValue(out double value);
        public abstract void SetValue(ValueDescription type, object value);
        public abstract void SetValue(object value);
        public abstract bool Supports(ValueDescription type);

        public virtual bool GetValue(out KeyValuePair<int, string> value)
        {
            value = Enumeration;
            return mSupportedValueDescription == ValueDescription.Enumeration;
        }

        /// <summary>Number of bytes of one value of the data type.</summary>
        protected static int GetNumberOfDataElements(DATATYPE datatype)
        {
            return datatype.GetNumberOfBytes();
        }

        public void InvokeUploadFailed(XCPCommandErrorEventArgs args)
        {
            var handler = UploadFailed;
            if (handler != null)
                handler(args);
        }

        public void InvokeDownloadSuccess()
        {
            var handler = DownloadSuccess;
            if (handler != null)
                handler();
        }

        public void InvokeDownloadFailed(XCPCommandErrorEventArgs args)
        {
            var handler = DownloadFailed;
            if (handler != null)
                handler(args);
        }

        /// <summary>Copies the newest logged values into the array, the newest last; false when fewer are logged.</summary>
        public bool CopyNRecentValues(ref double[] values)
        {
            if (values == null || m2DVector.Count < values.Length)
                return false;
            int start = m2DVector.Count - values.Length;
            for (int i = 0; i < values.Length; i++)
                values[i] = m2DVector[start + i].Value;
            return true;
        }

        /// <summary>Raises LogStart so the message resets its state for a new log.</summary>
        public void StartLog()
        {
            var handler = LogStart;
            if (handler != null)
                handler();
        }

        public virtual void Clear()
        {
            m2DVector.Clear();
            m1DVector.Clear();
            mDataPackets.Clear();
            var handler = Cleared;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void UpdateProperty(string property)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }

        public void UpdateAllProperties()
        {
            UpdateProperty(string.Empty);
        }

        public virtual void Dispose()
        {
            Clear();
        }
    }
}
