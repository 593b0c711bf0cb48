/*
 * Wraps one measurement description as an XCP-over-TCP/IP log channel. It exposes the
 * measurement's address, datatype, limits and naming, and turns raw bytes from upload packets or
 * DAQ payloads into numbers. Those numbers go through the measurement's conversion and are stored
 * as time-stamped samples. Initialize picks the value description once, in the constructor, and
 * that choice steers AddValue, GetValue and Supports. Samples flow from InterpretBytes to AddValue
 * and into the sample buffers, and may be handed to a thread-pool worker that drains a
 * visualization queue and raises PushEnumerableUpdate.
 */
using ObdaFen.Common.Helpers;
using ObdaFen.Common.Interfaces;
using ObdaFen.Core.Messages;
using ObdaFen.Core.XCP.CAN;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaFen.Core.XCP
{
    public class XCPOnTcpIpLogMessage : XCPMessage, IDataModifiableAndExportable<double, double>
    {
        /// <summary>
        /// Source of every piece of metadata in this class: address, datatype, byte order, limits,
        /// dimensions, names and the conversion used by AddValue and Enumeration.
        /// </summary>
        protected Measurement mMeasurement;
        /// <summary>
        /// Incremented once for each sample that AddValue accepts. Reset only by the constructor
        /// and Clear, so it can exceed the buffer length after FIFO trimming or view-only
        /// replacement.
        /// </summary>
        private long mNumberOfElementsEnqueuedSinceLastCleared;
        /// <summary>
        /// Fixed in the constructor from the datatype and never changed afterwards. Upload packets
        /// must match it exactly, and DAQ decoding is skipped when it is 8 or more.
        /// </summary>
        private int mNumberOfDataElements;

        public override event System.Action<double, double> PushUpdate;
        /// <summary>
        /// Raised from a thread-pool thread by UpdateVisualizationOnAnotherThread, not on the
        /// thread that called AddValue, so handlers must marshal to a UI thread themselves.
        /// </summary>
        public override event System.Action<IEnumerable<double>, IEnumerable<double>> PushEnumerableUpdate;
        public override event System.Action<IEnumerable<KeyValuePair<double, double>>> PushVectorUpdate;

        #region public properties...

        public override int Interval
        {
            get
            {
                return mInterval;
            }
            // A new interval is only accepted here when the measurement has no MaxRefresh, or when
            // its MaxRefresh is in the time domain and GetMaxMillisecondRefreshRate succeeds. In
            // the second case the stored interval becomes the smaller of the value written through
            // ref and the requested value. In every other case the old interval stays.
            set
            {
                if (mMeasurement.MaxRefresh.HasValue)
                {
                    if (mMeasurement.MaxRefresh.Value.IsInTimeDomain && mMeasurement.MaxRefresh.Value.GetMaxMillisecondRefreshRate(ref mInterval))
                    {
                        mInterval = Math.Min(mInterval, value);
                    }
                }
                else
                {
                    mInterval = value;
                }
            }
        }

        public override int Count
        {
            get
            {
                // Scalar and Enumeration samples are stored by AddValue as (time, value) pairs,
                // the same way as Vector2D, so all three report the count of the 2D collection.
                switch(mSupportedValueDescription)
                {
                    case Core.Interfaces.ValueDescription.Vector1D:
                        return Vector1D.Count;
                    case Core.Interfaces.ValueDescription.Vector2D:
                        return Vector2D.Count;
                    case Core.Interfaces.ValueDescription.Enumeration:
                        return Vector2D.Count;
                    case Core.Interfaces.ValueDescription.Scalar:
                        return Vector2D.Count;
                }
                return 1;
            }
        }

        public long NumberOfElementsEnqueuedSinceLastCleared 
        {
            get { return mNumberOfElementsEnqueuedSinceLastCleared; }
        }

        public double UpperLimit
        {
            get
            {
                return mMeasurement.UpperLimit;
            }
        }

        public double LowerLimit
        {
            get
            {
                return mMeasurement.LowerLimit;
            }
        }

        public string Annotation
        {
            get
            {
                // Uses the annotation text when an annotation exists; otherwise it falls back to
                // the measurement's long identifier.
                return mMeasurement.Annotation != null ? mMeasurement.Annotation.Value.Text : mMeasurement.LongIdentifier;
            }
        }

        public override bool IsLittleEndian
        {
            // Both MSB_LAST and LITTLE_ENDIAN count as little endian. InterpretBytes passes this
            // flag to every multi-byte decoder.
            get { return mMeasurement.ByteOrder == BYTE_ORDER.MSB_LAST || mMeasurement.ByteOrder == BYTE_ORDER.LITTLE_ENDIAN; }
        }

        public override bool IsAccessible
        {
            get { return mMeasurement.ECUAddress != null; }
        }

        public override int Address
        {
            // A missing ECU address counts as 0 before the constructor's offset is added. For
            // example, ECUAddress 0x1000 with offset 4 gives 0x1004, and no address with offset 4
            // gives 4.
            get { return (mMeasurement.ECUAddress ?? 0) + mAddressOffset; }
        }

        public override int AddressExtension
        {
            get { return mMeasurement.ECUAddressExtension ?? 0; }
        }

        public override int BitOffset
        {
            get { return mMeasurement.BitMask ?? 255; }
        }

        public override int NumberOfDataElements
        {
            get { return mNumberOfDataElements; }
        }

        protected override KeyValuePair<int, string> Enumeration
        {
            // Decodes the newest raw sample lazily, because AddValue stores Enumeration samples
            // unconverted. RecentValue is clamped into [LowerLimit, UpperLimit] and then truncated
            // to int. For example, limits 0..3 with RecentValue 5.7 give 3, and 2.9 gives 2. A
            // failed lookup, or no samples at all, stores (-1, "N/A"). The result is written to
            // base.Enumeration before being returned.
            get
            {
                var vt = new KeyValuePair<int, string>();
                if (this.HasValues && mMeasurement.Convert((int)Math.Max(LowerLimit, Math.Min(RecentValue, UpperLimit)), out vt))
                {
                    Enumeration = vt;
                }
                else
                {
                    Enumeration = new KeyValuePair<int, string>(-1, "N/A");
                }
                return base.Enumeration;
            }
            set
            {
                base.Enumeration = value;
            }
        }

        public bool IsScalar
        {
            get
            {
                return mMeasurement.MatrixDim == null || mMeasurement.MatrixDim.Value.IsScalar;
            }
        }

        public override KeyValuePair<double, double> this[int index]
        {
            get
            {
                // Keys are the raw timestamps given to AddValue. They are scaled by 0.001 here,
                // the same factor used for the visualization queue, so a stored key of 2500 is
                // returned as 2.5.
                return new KeyValuePair<double, double>(m2DVector[index].Key * 0.001, m2DVector[index].Value);
            }
        }

        public override DataType DataType
        {
            // Maps the measurement datatype onto the message DataType. Any datatype not listed
            // reports UInt8.
            get { switch (mMeasurement.Datatype)
                {
                    case DATATYPE.UBYTE:
                        return ObdaFen.Core.Messages.DataType.UInt8;
                    case DATATYPE.SBYTE:
                        return ObdaFen.Core.Messages.DataType.Int8;
                    case DATATYPE.UWORD:
                        return ObdaFen.Core.Messages.DataType.UInt16;
                    case DATATYPE.SWORD:
                        return ObdaFen.Core.Messages.DataType.Int16;
                    case DATATYPE.ULONG:
                        return ObdaFen.Core.Messages.DataType.UInt32;
                    case DATATYPE.SLONG:
                        return ObdaFen.Core.Messages.DataType.Int32;
                    case DATATYPE.FLOAT32_IEEE:
                        return ObdaFen.Core.Messages.DataType.Single;
                    case DATATYPE.FLOAT64_IEEE:
                        return ObdaFen.Core.Messages.DataType.Double;
                    default:
                        return ObdaFen.Core.Messages.DataType.UInt8;
            } }
        }

        public override MatrixDim Dimensions
        {
            get { return mMeasurement.MatrixDim != null ? mMeasurement.MatrixDim.Value : MatrixDim.Scalar; }
        }

        public override string UniqueId
        {
            // Built from DisplayName, whereas FullName is built from the measurement path and
            // name, so two measurements with equal display names share a UniqueId.
            get { return string.Format("XCPOnTcpIp.{0}", DisplayName); }
        }
        #endregion public properties...

        #region construct...

        /// <summary>
        /// The base is built with 1 as its second argument. A null measurement throws
        /// ArgumentNullException and a null driver throws ArgumentException, both before any field
        /// is set.
        /// </summary>
        public XCPOnTcpIpLogMessage(Measurement measurement, Core.XCP.Interfaces.IXCPDriver driver, int addressOffset = 0)
            : base(driver, 1)
        {
            if (measurement == null)
            {
                throw new System.ArgumentNullException("Measurement cannot be null!");
            }
            else if (driver == null)
            {
                throw new System.ArgumentException("No available XCP TcpIp driver!");
            }

            mAddressOffset = addressOffset;
            mMeasurement = measurement;
            // Samples for this message are requested through the driver's on-demand DAQ list.
            mDAQList = driver.OnDemandDaqList;
            // mNumberOfDataElements must be set before any packet arrives. EnqueueUploadPacket
            // matches byte counts against it, and EnqueueDAQPacket tests it.
            this.mNumberOfDataElements = GetNumberOfDataElements(mMeasurement.Datatype);
            mNumberOfElementsEnqueuedSinceLastCleared = 0;
            // Must run after mMeasurement is assigned, because it reads the measurement's
            // dimensions and conversion type.
            Initialize();
        }

        /// <summary>
        /// Chooses the single value description the rest of the class keys on. The rules are
        /// checked in order. A row of values (X &gt; 1, Y == 1, Z &lt;= 1) is handled as Scalar. A
        /// matrix with X &gt; 1, Y &gt; 1 and Z &lt;= 1 is Vector2D. A TAB_VERB conversion is
        /// Enumeration. Everything else is Scalar. For example, (4,1,1) gives Scalar, (4,3,1) gives
        /// Vector2D, and no dimensions with TAB_VERB gives Enumeration.
        /// </summary>
        private void Initialize()
        {
            if (mMeasurement.MatrixDim != null &&
                mMeasurement.MatrixDim.Value.X > 1 &&
                mMeasurement.MatrixDim.Value.Y == 1 &&
                mMeasurement.MatrixDim.Value.Z <= 1)
            {
                this.mSupportedValueDescription = Core.Interfaces.ValueDescription.Scalar;
            }
            else if (mMeasurement.MatrixDim != null &&
                mMeasurement.MatrixDim.Value.X > 1 &&
                mMeasurement.MatrixDim.Value.Y > 1 &&
                mMeasurement.MatrixDim.Value.Z <= 1)
            {
                this.mSupportedValueDescription = Core.Interfaces.ValueDescription.Vector2D;
            }
            else if (mMeasurement.ConversionType == CONVERSION_TYPE.TAB_VERB)
            {
                this.mSupportedValueDescription = Core.Interfaces.ValueDescription.Enumeration;
            }
            else
            {
                this.mSupportedValueDescription = Core.Interfaces.ValueDescription.Scalar;
            }
        }

        #endregion construct...

        #region implemented abstract members of XCPMessage

        public override Core.Interfaces.ControlBindingDirection Direction
        {
            // Read-write measurements bind TwoWay; all others bind OneWay.
            get { return mMeasurement.IsReadWrite ? Core.Interfaces.ControlBindingDirection.TwoWay : Core.Interfaces.ControlBindingDirection.OneWay; }
        }

        public override string FullName
        {
            // '|' separators in the measurement path become dots. For example, Path "A|B" with
            // Name "x" gives "XCPOnTcpIp.A.B.x".
            get { return string.Format("XCPOnTcpIp.{0}.{1}", this.mMeasurement.Path.Replace('|', '.'), this.mMeasurement.Name); }
        }

        /// <summary>
        /// The interval is taken as milliseconds, so hz = 1000 / mInterval. For example, 20 ms
        /// gives 50 Hz. Returns false with hz 0 when the interval is zero or negative.
        /// </summary>
        public override bool GetSampleTime(out double hz)
        {
            hz = 0;
            if (mInterval > 0)
            {
                hz = 1 / (mInterval / 1000d);
            }

            return hz > 0;
        }

        /// <summary>
        /// The requested type must equal the chosen description exactly, or value stays null.
        /// Results that are value types are boxed and so are never null, which means success
        /// depends on the typed overload's return value.
        /// </summary>
        public override bool GetValue(Core.Interfaces.ValueDescription type, out object value)
        {
            value = null;

            if (mSupportedValueDescription == type)
            {
                switch (mSupportedValueDescription)
                {
                    case Core.Interfaces.ValueDescription.Vector1D:
                        List<double> doubleBuffer;
                        if (GetValue(out doubleBuffer))
                        {
                            value = doubleBuffer;
                        }
                        break;
                    case Core.Interfaces.ValueDescription.Vector2D:
                        List<KeyValuePair<double, double>> doubleDoubleBuffer;
                        if (GetValue(out doubleDoubleBuffer))
                        {
                            value = doubleDoubleBuffer;
                        }
                        break;
                    case Core.Interfaces.ValueDescription.Enumeration:
                        KeyValuePair<int, string> intStringBuffer;
                        if (GetValue(out intStringBuffer))
                        {
                            value = intStringBuffer;
                        }
                        break;
                    case Core.Interfaces.ValueDescription.Scalar:
                        double scalarBuffer;
                        if (GetValue(out scalarBuffer))
                        {
                            value = scalarBuffer;
                        }
                        break;
                }
            }

            return value != null;
        }

        /// <summary>
        /// Returns the 2D buffer and true regardless of the value description. This is the route by
        /// which Scalar and Enumeration messages, which Supports reports as Vector2D-capable, hand
        /// out their (time, value) history.
        /// </summary>
        public override bool GetValue(out List<KeyValuePair<double, double>> value)
        {
            value = Vector2D;
            return true;
        }

        public override bool GetValue(out List<double> value)
        {
            if (mSupportedValueDescription == Core.Interfaces.ValueDescription.Vector1D)
            {
                value = Vector1D;
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// No string form exists for this message, so this overload always reports failure.
        /// </summary>
        public override bool GetValue(out string value)
        {
            value = null;
            return false;
        }

        public override bool GetValue(out KeyValuePair<int, string> value)
        {
            if (mSupportedValueDescription == Core.Interfaces.ValueDescription.Enumeration)
            {
                value = Enumeration;
                return true;
            }
            else
            {
                value = new KeyValuePair<int, string>();
                return false;
            }
        }

        /// <summary>
        /// Needs both a Scalar description and the message being enabled. A failed conversion in
        /// AddValue disables the message, after which this returns false.
        /// </summary>
        public override bool GetValue(out double value)
        {
            if (mSupportedValueDescription == Core.Interfaces.ValueDescription.Scalar &&
                 IsEnabled)
            {
                value = RecentValue;
                return true;
            }
            else
            {
                value = 0;
                return false;
            }
        }

        public override string Name
        {
            get
            {
                // Prefers the display identifier and falls back to the measurement name when that
                // identifier is null, empty or whitespace.
                return !string.IsNullOrWhiteSpace(mMeasurement.DisplayIdentifier) ? mMeasurement.DisplayIdentifier : mMeasurement.Name;
            }
        }

        public override void SetValue(Core.Interfaces.ValueDescription type, object value)
        {
            if (mMeasurement.IsReadWrite && type == mSupportedValueDescription)
            {
            }
        }

        public override void SetValue(object value)
        {
            if (mMeasurement.IsReadWrite)
            {
            }
        }

        /// <summary>
        /// The requested type is tested bitwise, so a combined flag value matches if any supported
        /// bit is set. Scalar and Enumeration messages also accept Vector2D, while every other
        /// description needs an exact match.
        /// </summary>
        public override bool Supports(Core.Interfaces.ValueDescription type)
        {
            switch (mSupportedValueDescription)
            {
                case Core.Interfaces.ValueDescription.Scalar:
                    return ((type & Core.Interfaces.ValueDescription.Vector2D) != 0 ||
                        (type & Core.Interfaces.ValueDescription.Scalar) != 0);
                case Core.Interfaces.ValueDescription.Enumeration:
                    return ((type & Core.Interfaces.ValueDescription.Vector2D) != 0 ||
                        (type & Core.Interfaces.ValueDescription.Enumeration) != 0);
                default:
                    return mSupportedValueDescription == type;
            }
        }

        public override Core.Interfaces.ValueDescription ValueDescription
        {
            // The description is fixed by Initialize; values assigned through the setter are
            // ignored.
            get
            {
                return mSupportedValueDescription;
            }
            set
            {
            }
        }

        /// <summary>
        /// The busy flag is set before the work item is queued, so AddValue calls that come in
        /// while the worker is pending or running only enqueue data and do not start a second
        /// worker.
        /// </summary>
        private void UpdateVisualizationAsync()
        {
            mBusyUpdatingVisualization = true;
            // thread work
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(UpdateVisualizationOnAnotherThread));
        }

        /// <summary>
        /// Each pass calls SwitchQueueAndHold and reads the hold queue out as x and y sequences. It
        /// raises PushEnumerableUpdate with them, then clears the hold queue. Passes repeat until
        /// the visualization queue reports empty. Only then is the busy flag cleared, so AddValue
        /// can start a new worker.
        /// </summary>
        private void UpdateVisualizationOnAnotherThread(object state)
        {
            IEnumerable<double> xValues = null;
            IEnumerable<double> yValues = null;
            do
            {
                mVisualizationQueue.SwitchQueueAndHold();
                if (mVisualizationQueue.EmptyHoldQueue(out xValues, out yValues))
                {
                    if (PushEnumerableUpdate != null)
                    {
                        PushEnumerableUpdate(xValues, yValues);
                    }
                    mVisualizationQueue.ClearHoldQueue();
                }
            }
            while (!mVisualizationQueue.IsEmpty);

            mBusyUpdatingVisualization = false;
        }

        /// <summary>
        /// Returns false when the message is disabled. For Scalar, Vector2D and Vector1D, the raw
        /// value goes through the measurement conversion first. A failed conversion disables the
        /// message and returns false. Enumeration values are stored raw.
        /// </summary>
        public override bool AddValue(long time, double value)
        {
            if (IsEnabled)
            {
                switch (mSupportedValueDescription)
                {
                    case Core.Interfaces.ValueDescription.Scalar:
                        if (mMeasurement.Convert(value, out value))
                        {
                            // In view-only mode the newest sample replaces the previous one, so
                            // the buffer holds at most one entry.
                            if (mViewOnly && m2DVector.Count > 0)
                            {
                                m2DVector.RemoveAt(m2DVector.Count - 1);
                            }
                            m2DVector.Add(new KeyValuePair<double, double>(time, value));

                            // Trims the oldest samples down to the FIFO size. For example, with
                            // mFifoSize 100 and 101 entries, RemoveRange(0, 1) drops the first
                            // one. A null mFifoSize means the buffer is unbounded.
                            if (this.mFifoSize != null && m2DVector.Count > this.mFifoSize)
                            {
                                m2DVector.RemoveRange(0, m2DVector.Count - this.mFifoSize.Value);
                            }

                            // Visualization data is queued only while someone subscribes to
                            // PushEnumerableUpdate. Its time axis is the raw timestamp divided by
                            // 1000.
                            if (PushEnumerableUpdate != null)
                            {
                                mVisualizationQueue.Enqueue(time / 1000d, value);
                                if (!mBusyUpdatingVisualization)
                                {
                                    UpdateVisualizationAsync();
                                }
                            }

                            mNumberOfElementsEnqueuedSinceLastCleared++;

                            return true;
                        }
                        else
                        {
                            IsEnabled = false;
                        }
                        break;
                    case Core.Interfaces.ValueDescription.Vector2D:
                        if (mMeasurement.Convert(value, out value))
                        {
                            if (mViewOnly && m2DVector.Count > 0)
                            {
                                m2DVector.RemoveAt(m2DVector.Count - 1);
                            }
                            m2DVector.Add(new KeyValuePair<double, double>(time, value));

                            if (this.mFifoSize != null && m2DVector.Count > this.mFifoSize)
                            {
                                m2DVector.RemoveRange(0, m2DVector.Count - this.mFifoSize.Value);
                            }

                            if (PushEnumerableUpdate != null)
                            {
                                mVisualizationQueue.Enqueue(time / 1000d, value);

                                if (!mBusyUpdatingVisualization)
                                {
                                    UpdateVisualizationAsync();
                                }
                            }

                            mNumberOfElementsEnqueuedSinceLastCleared++;

                            return true;
                        }
                        else
                        {
                            IsEnabled = false;
                        }
                        break;
                    case Core.Interfaces.ValueDescription.Vector1D:
                        // Vector1D samples keep only the converted value without its timestamp,
                        // but the visualization queue still receives the scaled time.
                        if (mMeasurement.Convert(value, out value))
                        {
                            if (mViewOnly && m1DVector.Count > 0)
                            {
                                m1DVector.RemoveAt(m1DVector.Count - 1);
                            }
                            m1DVector.Add(value);

                            if (this.mFifoSize != null && m1DVector.Count > this.mFifoSize)
                            {
                                m1DVector.RemoveRange(0, m1DVector.Count - this.mFifoSize.Value);
                            }

                            if (PushEnumerableUpdate != null)
                            {
                                mVisualizationQueue.Enqueue(time / 1000d, value);
                                if (!mBusyUpdatingVisualization)
                                {
                                    UpdateVisualizationAsync();
                                }
                            }

                            mNumberOfElementsEnqueuedSinceLastCleared++;

                            return true;
                        }
                        else
                        {
                            IsEnabled = false;
                        }
                        break;
                    case Core.Interfaces.ValueDescription.Enumeration:
                        // don't convert... only do so when we need to know the value
                        if (mViewOnly && m2DVector.Count > 0)
                        {
                            m2DVector.RemoveAt(m2DVector.Count - 1);
                        }
                        m2DVector.Add(new KeyValuePair<double, double>(time, value));

                        if (this.mFifoSize != null && m2DVector.Count > this.mFifoSize)
                        {
                            m2DVector.RemoveRange(0, m2DVector.Count - this.mFifoSize.Value);
                        }

                        if (PushEnumerableUpdate != null)
                        {
                            mVisualizationQueue.Enqueue(time / 1000d, value);

                            if (!mBusyUpdatingVisualization)
                            {
                                UpdateVisualizationAsync();
                            }
                        }

                        mNumberOfElementsEnqueuedSinceLastCleared++;

                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the fields directly, so the interval set here bypasses the MaxRefresh limit
        /// applied by the Interval setter. It then calls UpdateProperty for both "LogUnits" and
        /// "Interval".
        /// </summary>
        public override void ChangeLogUnits(CAN.TimestampUnit unit, int interval)
        {
            mTimestampUnit = unit;
            mInterval = interval;
            UpdateProperty("LogUnits");
            UpdateProperty("Interval");
        }

        /// <summary>
        /// Packets whose byte count equals NumberOfDataElements are decoded directly from offset 0.
        /// Shorter packets are kept in DataPackets as a pending fragment, and empty packets are
        /// dropped.
        /// </summary>
        public override void EnqueueUploadPacket(XCPDataPacket packet)
        {
            if (packet.IsEmpty)
            {
                return;
            }
            else if (packet.ByteCount == NumberOfDataElements)
            {
                double value;
                if (InterpretBytes(packet.Data, 0, out value))
                {
                    AddValue(packet.Timestamp,
                        value);
                }
            }
            else if (IsDataPacketPending)
            {
                var pending = new XCPDataPacket(DataPackets.First(),
                    packet.Data);
                if (pending.ByteCount == NumberOfDataElements)
                {
                    double value;
                    if (InterpretBytes(pending.Data, 0, out value))
                    {
                        AddValue(pending.Timestamp,
                            value);
                    }
                    DataPackets.Clear();
                }
                else if (pending.ByteCount > NumberOfDataElements)
                {
                    DataPackets.Clear();
                }
            }
            else
            {
                DataPackets.Add(packet);
            }
        }

        public override bool AddValue(KeyValuePair<long, double> value)
        {
            return AddValue(value.Key, value.Value);
        }

        /// <summary>
        /// Resets the enqueue counter together with the base class's own clearing.
        /// </summary>
        public void Clear()
        {
            mNumberOfElementsEnqueuedSinceLastCleared = 0;
            base.Clear();
        }

        /// <summary>
        /// Byte types ignore endianness. The 16-, 32- and 64-bit decoders get IsLittleEndian and
        /// the reverseBytes flag. FLOAT64_IEEE and any datatype not listed decode as an IEEE
        /// double. Returns false when the helper reports failure.
        /// </summary>
        public override bool InterpretBytes(byte[] values, int index, out double result, bool reverseBytes = false)
        {
            switch (mMeasurement.Datatype)
            {
                case DATATYPE.SBYTE:
                    if (!XCPOnCANHelper.InterpretSByte(values, index, out result))
                    {
                        return false;
                    }
                    break;
                case DATATYPE.UBYTE:
                    if (!XCPOnCANHelper.InterpretByte(values, index, out result))
                    {
                        return false;
                    }
                    break;
                case DATATYPE.SWORD:
                    if (!XCPOnCANHelper.InterpretShort(values, index, IsLittleEndian, out result, reverseBytes))
                    {
                        return false;
                    }
                    break;
                case DATATYPE.UWORD:
                    if (!XCPOnCANHelper.InterpretUShort(values, index, IsLittleEndian, out result, reverseBytes))
                    {
                        return false;
                    }
                    break;
                case DATATYPE.SLONG:
                    if (!XCPOnCANHelper.InterpretInt(values, index, IsLittleEndian, out result, reverseBytes))
                    {
                        return false;
                    }
                    break;
                case DATATYPE.ULONG:
                    if (!XCPOnCANHelper.InterpretUInt(values, index, IsLittleEndian, out result, reverseBytes))
                    {
                        return false;
                    }
                    break;
                case DATATYPE.FLOAT32_IEEE:
                    if (!XCPOnCANHelper.InterpretFloatIEEE(values, index, IsLittleEndian, out result, reverseBytes))
                    {
                        return false;
                    }
                    break;
                case DATATYPE.FLOAT64_IEEE:
                default:
                    if (!XCPOnCANHelper.InterpretDoubleIEEE(values, index, IsLittleEndian, out result, reverseBytes))
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        public override bool Convert(double value, out double result)
        {
            return mMeasurement.Convert(value, out result);
        }

        /// <summary>
        /// Looks the integer up in the measurement's conversion and returns only the text part of
        /// the pair, or null with false when the lookup fails.
        /// </summary>
        public override bool Convert(int value, out string result)
        {
            KeyValuePair<int, string> kvp;
            if (mMeasurement.Convert(value, out kvp))
            {
                result = kvp.Value;
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Payloads no longer than DAQPayload.StartByte are ignored. The value is read at StartByte
        /// with the given byte-reversal flag. A decode failure disables the message, so later DAQ
        /// packets are skipped until IsEnabled is set again.
        /// </summary>
        public override void EnqueueDAQPacket(long timestamp, byte[] payload, bool reverseBytes = false)
        {
            if (mIsEnabled &&
                payload.Length > DAQPayload.StartByte)
            {
                if (mNumberOfDataElements < 8)
                {
                    double val;
                    if (InterpretBytes(payload, DAQPayload.StartByte, out val, reverseBytes))
                    {
                        AddValue(timestamp,
                            val);
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                }
            }
        }
        #endregion implemented abstract members of XCPMessage

        /// <summary>
        /// Each axis defaults to 1 when the measurement has no matrix dimensions.
        /// </summary>
        public void GetDimensions(out int x, out int y, out int z)
        {
            x = 1;
            y = 1;
            z = 1;
            if (mMeasurement.MatrixDim != null)
            {
                x = mMeasurement.MatrixDim.Value.X;
                y = mMeasurement.MatrixDim.Value.Y;
                z = mMeasurement.MatrixDim.Value.Z;
            }
        }

        /// <summary>
        /// A message compares equal to its own Measurement object. Comparisons with anything else
        /// use the base equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Measurement)
            {
                return (obj as Measurement).Equals(mMeasurement);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return FullName;
        }

        #region IDataExportable Members

        string IDataModifiableAndExportable<double, double>.Name
        {
            get { return this.DisplayName; }
        }

        string IDataModifiableAndExportable<double, double>.Interface
        {
            get { return "XCPOnTcpIp"; }
        }

        int IDataModifiableAndExportable<double, double>.Count
        {
            get { return this.Count; }
        }

        IEnumerable<KeyValuePair<double, double>> IDataModifiableAndExportable<double, double>.Values
        {
            // Exposes the live 2D buffer rather than a snapshot, so later AddValue calls and the
            // trims below change what callers enumerate.
            get { return this.m2DVector; }
        }

        void IDataModifiableAndExportable<double, double>.TrimStart(int numberOfSamples)
        {
            // Delegates to TrimStart on the 2D buffer; the enqueue counter is not changed.
            this.m2DVector.TrimStart(numberOfSamples);
        }

        void IDataModifiableAndExportable<double, double>.TrimEnd(int numberOfSamples)
        {
            this.m2DVector.TrimEnd(numberOfSamples);
        }

        #endregion
    }
}
