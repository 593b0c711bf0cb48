/*
 * Wraps one A2L measurement record as a loggable XCP-on-CAN signal. Raw bytes arrive as DAQ
 * payloads or upload packets and are decoded by the measurement's data type and byte order.
 * AddValue then converts them through the measurement and stores them as time/value pairs. The
 * value description chosen at construction, from the matrix dimensions and conversion type,
 * decides where samples are kept and which GetValue overloads return data. Accepted samples can
 * also be queued for a thread-pool worker that pushes batches to PushEnumerableUpdate subscribers,
 * with a busy flag shared between AddValue and that worker. A failed decode or conversion clears
 * IsEnabled, which stops further samples from being stored.
 */
using ObdaFen.Common.Interfaces;
using ObdaFen.Core.Interfaces;
using ObdaFen.Core.Messages;
using ObdaFen.Core.XCP.CAN;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ObdaFen.Core.XCP
{
    public class XCPOnCANLogMessage :
        XCPMessage
    , IDataModifiableAndExportable<double, double>
    {
        protected Measurement mMeasurement;                           // The XCP A2L measurement record describing a XCPOnCANVariant
        private int mNumberOfDataElements;                            //In our case we will have at max 8 "byte" elements in a xcp variable

        public override event Action<double, double> PushUpdate;

        /// <summary>
        /// Raised by UpdateVisualizationAsync on a thread-pool thread with batches of scaled times
        /// and converted values. Whether it has subscribers also decides whether AddValue queues
        /// samples for visualization at all.
        /// </summary>
        public override event Action<IEnumerable<double>, IEnumerable<double>> PushEnumerableUpdate;

        public override event Action<IEnumerable<KeyValuePair<double, double>>> PushVectorUpdate;

        public override int Interval
        {
            get
            {
                return mInterval;
            }
            // mInterval is passed by ref to GetMaxMillisecondRefreshRate, so the limit compared
            // against is whatever that call leaves in it. The requested value is then capped by
            // that limit, e.g. a limit of 100 with a request of 250 gives 100, and a request of 20
            // gives 20. When a refresh limit exists but is not in the time domain, or the call
            // returns false, the requested value is not stored.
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
                // AddValue appends Vector1D samples to m1DVector and every other kind as
                // time/value pairs to m2DVector.
                switch (mSupportedValueDescription)
                {
                    case ValueDescription.Vector1D: return Vector1D.Count;
                    case ValueDescription.Vector2D: return Vector2D.Count;
                    case ValueDescription.Enumeration: return Vector2D.Count;
                    case ValueDescription.Scalar: return Vector2D.Count;
                    default: return (1);
                }
            }
        }

        public double UpperLimit
        {
            get {return mMeasurement.UpperLimit;}
        }

        public double LowerLimit
        {
            get {return mMeasurement.LowerLimit;}
        }

        public string Annotation
        {
            get {return mMeasurement.Annotation.HasValue ? mMeasurement.Annotation.Value.Text : mMeasurement.LongIdentifier;}
        }

        public override bool IsLittleEndian
        {
            get
            {
                // A2L treats MSB_LAST and LITTLE_ENDIAN as the same little-endian order, so either
                // one counts here.
                return ((mMeasurement.ByteOrder == BYTE_ORDER.MSB_LAST) || (mMeasurement.ByteOrder == BYTE_ORDER.LITTLE_ENDIAN));
            }
        }

        public override bool IsAccessible
        {
            get
            {
                return (mMeasurement.ECUAddress.HasValue ? true : false);
            }
        }

        public override int Address
        {
            get
            {
                // A measurement without an ECU address contributes 0, leaving only the offset
                // given to the constructor, e.g. 0x1000 plus an offset of 4 gives 0x1004.
                return (mMeasurement.ECUAddress.GetValueOrDefault(0) + mAddressOffset);
            }
        }

        public override int AddressExtension
        {
            get
            {
                return (mMeasurement.ECUAddressExtension.GetValueOrDefault(0));
            }
        }

        public override int BitOffset
        {
            get
            {
                // Falls back to 0xFF when the measurement carries no bit mask.
                return (mMeasurement.BitMask.GetValueOrDefault(0xFF));
            }
        }

        public override int NumberOfDataElements
        {
            get { return mNumberOfDataElements; }
        }

        protected override KeyValuePair<int, string> Enumeration
        {
            // The value is recomputed on each read from the latest sample, and the result is
            // written to the base property through the setter before being returned.
            get
            {
                KeyValuePair<int, string> value;
                // RecentValue is clamped into the limits and then truncated toward zero by the int
                // cast, e.g. limits 0 to 5 turn 7.8 into 5 and 2.9 into 2, before the
                // measurement's table lookup. With no samples, or when the lookup fails, the pair
                // (-1, "N/A") is used.
                if (HasValues && mMeasurement.Convert((int )Math.Max(LowerLimit, Math.Min(RecentValue, UpperLimit)), out value))
                {
                    Enumeration = value;
                }
                else
                {
                    Enumeration = new KeyValuePair<int, string>(-1, "N/A");
                }
                return (base.Enumeration);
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
                return (!mMeasurement.MatrixDim.HasValue || mMeasurement.MatrixDim.Value.IsScalar);
            }
        }

        public override KeyValuePair<double, double> this[int index]
        {
            get
            {
                // m2DVector keeps the raw time passed to AddValue, so the key is scaled by 1/1000
                // here, matching the scaling used for the visualization queue, e.g. 2500 becomes
                // 2.5.
                return (new KeyValuePair<double, double>(m2DVector[index].Key * 0.001, m2DVector[index].Value));
            }
        }

        public override ObdaFen.Core.Messages.DataType DataType
        {
            get
            {
                switch (mMeasurement.Datatype)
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
                    // Any A2L type without a case here is reported as UInt8.
                    default:
                        return ObdaFen.Core.Messages.DataType.UInt8;
                }
            }
        }

        public override MatrixDim Dimensions
        {
            get
            {
                // A measurement without matrix dimensions is reported as MatrixDim.Scalar.
                return(mMeasurement.MatrixDim.GetValueOrDefault(MatrixDim.Scalar));
            }
        }

        public override string UniqueId
        {
            get
            {
                return (string.Format("XCPOnCAN.{0}",DisplayName));
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null measurement and ArgumentException for a null
        /// driver. The measurement must be stored before Initialize runs, because Initialize and
        /// GetNumberOfDataElements both read it.
        /// </summary>
        public XCPOnCANLogMessage(Measurement measurement, XCPCANDriver master, int addressOffset = 0)
        : base(master, 1)
        {
            if (measurement == null)
            {
                throw new ArgumentNullException("Measurement cannot be null!");
            }
            if (master == null)
            {
                throw new ArgumentException("No available XCP CAN driver!");
            }
            mAddressOffset = addressOffset;
            mMeasurement = measurement;
            // Samples for this message are requested through the driver's on-demand DAQ list.
            mDAQList = master.OnDemandDaqList;
            Initialize();
            mNumberOfDataElements = GetNumberOfDataElements(mMeasurement.Datatype);
        }

        /// <summary>
        /// Picks the value description once, and that choice routes AddValue, GetValue and
        /// Supports. A 4x1x1 array is handled as Scalar and a 4x3x1 array as Vector2D. Anything
        /// else, such as no dimensions or a 2x2x2 array, is Enumeration when the conversion is a
        /// verbal table and Scalar otherwise.
        /// </summary>
        private void Initialize()
        {
            if ((mMeasurement.MatrixDim.HasValue && mMeasurement.MatrixDim.Value.X > 1 && mMeasurement.MatrixDim.Value.Y == 1 && mMeasurement.MatrixDim.Value.Z <= 1))
            {
                mSupportedValueDescription = ValueDescription.Scalar;
            }
            else if ((mMeasurement.MatrixDim.HasValue && mMeasurement.MatrixDim.Value.X > 1 && mMeasurement.MatrixDim.Value.Y > 1 && mMeasurement.MatrixDim.Value.Z <= 1))
            {
                mSupportedValueDescription = ValueDescription.Vector2D;
            }
            else
            {
                if (mMeasurement.ConversionType == CONVERSION_TYPE.TAB_VERB)
                {
                    mSupportedValueDescription = ValueDescription.Enumeration;
                }
                else
                {
                    mSupportedValueDescription = ValueDescription.Scalar;
                }
            }
        }

        public override ControlBindingDirection Direction
        {
            get
            {
                // Only read-write measurements bind in both directions; all others bind one way.
                return(mMeasurement.IsReadWrite ? ControlBindingDirection.TwoWay : ControlBindingDirection.OneWay);
            }
        }

        public override string FullName
        {
            // Pipe separators in the A2L path become dots, e.g. path "A|B" with name "x" gives
            // "XCPOnCAN.A.B.x".
            get { return (string.Format("XCPOnCAN.{0}.{1}", mMeasurement.Path.Replace('|','.'),mMeasurement.Name)); }
        }

        /// <summary>
        /// Turns the interval into a frequency as 1 / (interval / 1000), e.g. 20 gives 50. An
        /// interval of zero or less leaves hz at 0 and returns false.
        /// </summary>
        public override bool GetSampleTime(out double hz)
        {
            hz = 0.0;
            if (mInterval > 0)
            {
                hz = 1.0 / (mInterval / 1000.0);
            }
            return (hz > 0.0);
        }

        /// <summary>
        /// Returns data only when the requested description exactly equals the one chosen by
        /// Initialize, delegating to the matching typed overload. The result is true only when that
        /// overload produced a non-null value.
        /// </summary>
        public override bool GetValue(ValueDescription type, out Object value)
        {
            value = null;
            if (mSupportedValueDescription == type)
            {
                switch (mSupportedValueDescription)
                {
                    case ValueDescription.Scalar:
                        {
                            double scalar;
                            if (GetValue(out scalar))
                            {
                                value = scalar;
                            }
                            break;
                        }
                    case ValueDescription.Enumeration:
                        {
                            KeyValuePair<int, string> enumeration;
                            if (GetValue(out enumeration))
                            {
                                value = enumeration;
                            }
                            break;
                        }
                    case ValueDescription.Vector1D:
                        {
                            List<double> vector1d;
                            if (GetValue(out vector1d))
                            {
                                value = vector1d;
                            }
                            break;
                        }
                    case ValueDescription.Vector2D:
                        {
                            List<KeyValuePair<double, double>> vector2d;
                            if (GetValue(out vector2d))
                            {
                                value = vector2d;
                            }
                            break;
                        }
                }
            }
            return (value != null);
        }

        /// <summary>
        /// Hands out Vector2D and reports success whatever description was chosen.
        /// </summary>
        public override bool GetValue(out List<KeyValuePair<double, double>> value)
        {
                value = Vector2D;
                return (true);
        }

        public override bool GetValue(out List<double> value)
        {
                if (mSupportedValueDescription == ValueDescription.Vector1D)
                {
                    value = Vector1D;
                    return (true);
                }
            value = null;
            return (false);
        }

        public override bool GetValue(out string value)
        {
                value = null;
                return (false);
        }

        /// <summary>
        /// Reading Enumeration here refreshes it from the latest sample before it is returned.
        /// </summary>
        public override bool GetValue(out KeyValuePair<int, string> value)
        {
                if (mSupportedValueDescription == ValueDescription.Enumeration)
                {
                    value = Enumeration;
                    return(true);
                }
                value = default(KeyValuePair<int, string>);
                return (false);
        }

        /// <summary>
        /// A disabled message returns false with 0.0 even when samples exist.
        /// </summary>
        public override bool GetValue(out double value)
        {
            if ((mSupportedValueDescription == ValueDescription.Scalar) && IsEnabled)
            {
                value = RecentValue;
                return (true);
            }
            value = 0.0;
            return (false);
        }

        public override string Name
        {
            // A blank or whitespace-only display identifier falls back to the measurement name.
            get { return (string.IsNullOrWhiteSpace(mMeasurement.DisplayIdentifier) ? mMeasurement.Name : mMeasurement.DisplayIdentifier); }
        }

        public override void SetValue(ValueDescription type, Object value)
        {
            if (mMeasurement.IsReadWrite)
            {
                if (type == mSupportedValueDescription)
                {
                }
            }
        }

        public override void SetValue(object value)
        {
            if (mMeasurement.IsReadWrite)
            {
            }
        }

        /// <summary>
        /// ValueDescription is tested bitwise, so any requested flag combination that includes
        /// Vector2D also matches Scalar and Enumeration measurements, whose samples are kept as
        /// time/value pairs. Every other description must match exactly.
        /// </summary>
        public override bool Supports(ValueDescription type)
        {
            switch (mSupportedValueDescription)
            {
                case ValueDescription.Scalar:
                    {
                        return ((type & (ValueDescription.Vector2D | ValueDescription.Scalar)) != 0);
                    }
                case ValueDescription.Enumeration:
                    {
                        return ((type & (ValueDescription.Vector2D | ValueDescription.Enumeration)) != 0);

                    }
            }
            return (mSupportedValueDescription == type);
        }

        public override ValueDescription ValueDescription
        {
            get
            {
                return mSupportedValueDescription;
            }

            // Assignments are discarded, so the description set by Initialize stays fixed.
            set
            {
            }
        }

        private void UpdateVisualizationAsync()
        {
            // The flag is raised before the work item is queued, so AddValue calls arriving in the
            // meantime do not start a second worker.
            mBusyUpdatingVisualization = true;
            ThreadPool.QueueUserWorkItem(new WaitCallback(
                delegate (Object state)
                {
                    // The worker keeps looping while the queue reports data, so samples enqueued
                    // during a push are drained by the same worker before the busy flag is
                    // cleared.
                    do
                    {
                        var queueHasData = false;
                        mVisualizationQueue.SwitchQueueAndHold();
                        IEnumerable<double> columnA;
                        IEnumerable<double> columnB;
                        if (queueHasData = mVisualizationQueue.EmptyHoldQueue(out columnA, out columnB))
                        {
                            if (PushEnumerableUpdate != null)
                            {
                                PushEnumerableUpdate(columnA, columnB);
                            }
                        }
                        // The hold queue is cleared only after it actually yielded data.
                        if (queueHasData)
                        {
                            mVisualizationQueue.ClearHoldQueue();
                        }
                    } while (!mVisualizationQueue.IsEmpty);
                    mBusyUpdatingVisualization = false;
                }
            ));
        }

        /// <summary>
        /// Returns false without storing anything when the message is disabled or its description
        /// has no case here.
        /// </summary>
        public override bool AddValue(long time, double value)
        {
            if (IsEnabled)
            {
                switch (mSupportedValueDescription)
                {
                    case ValueDescription.Scalar:
                        {
                            // The raw decoded value is replaced by the measurement's converted
                            // value. A failed conversion disables the message, so later samples
                            // are dropped until IsEnabled is set again.
                            if (mMeasurement.Convert(value, out value))
                            {
                                // In view-only mode the previous sample is replaced, so the buffer
                                // holds just the latest value.
                                if((mViewOnly) && (m2DVector.Count > 0))
                                {
                                    m2DVector.RemoveAt(m2DVector.Count - 1);
                                }
                                m2DVector.Add(new KeyValuePair<double, double>(time, value));
                                // Keeps only the newest FIFO-size samples, e.g. 105 stored with a
                                // size of 100 drops the 5 oldest.
                                if (mFifoSize.HasValue && (m2DVector.Count > mFifoSize.Value))
                                {
                                    m2DVector.RemoveRange(0, m2DVector.Count - mFifoSize.Value);
                                }
                                // Samples are queued for visualization only while someone
                                // subscribes, with time scaled by 1/1000.
                                if (PushEnumerableUpdate != null)
                                {
                                    mVisualizationQueue.Enqueue(time / 1000.0,value);
                                    if (!mBusyUpdatingVisualization)
                                    {
                                        UpdateVisualizationAsync();
                                    }
                                }
                                return (true);
                            }
                            IsEnabled = false;
                            return (false);
                        }
                    case ValueDescription.Vector2D:
                        {
                            // Same storage path as Scalar: converted values kept as time/value
                            // pairs in m2DVector.
                            if (mMeasurement.Convert(value, out value))
                            {
                                if ((mViewOnly) && (m2DVector.Count > 0))
                                {
                                    m2DVector.RemoveAt(m2DVector.Count - 1);
                                }
                                m2DVector.Add(new KeyValuePair<double, double>(time, value));
                                if (mFifoSize.HasValue && (m2DVector.Count > mFifoSize.Value))
                                {
                                    m2DVector.RemoveRange(0, m2DVector.Count - mFifoSize.Value);
                                }
                                if (PushEnumerableUpdate != null)
                                {
                                    mVisualizationQueue.Enqueue(time / 1000.0, value);
                                    if (!mBusyUpdatingVisualization)
                                    {
                                        UpdateVisualizationAsync();
                                    }
                                }
                                return (true);
                            }
                            IsEnabled = false;
                            return (false);
                        }
                    case ValueDescription.Vector1D:
                        {
                            // Vector1D keeps values without timestamps in m1DVector. The timestamp
                            // still goes to the visualization queue.
                            if (mMeasurement.Convert(value, out value))
                            {
                                if ((mViewOnly) && (m1DVector.Count > 0))
                                {
                                    m1DVector.RemoveAt(m1DVector.Count - 1);
                                }
                                m1DVector.Add(value);
                                if (mFifoSize.HasValue && (m1DVector.Count > mFifoSize.Value))
                                {
                                    m1DVector.RemoveRange(0, m1DVector.Count - mFifoSize.Value);
                                }
                                if (PushEnumerableUpdate != null)
                                {
                                    mVisualizationQueue.Enqueue(time / 1000.0, value);
                                    if (!mBusyUpdatingVisualization)
                                    {
                                        UpdateVisualizationAsync();
                                    }
                                }
                                return (true);
                            }
                            IsEnabled = false;
                            return (false);
                        }
                    case ValueDescription.Enumeration:
                        {
                            // Enumeration samples are stored raw, without conversion; the table
                            // lookup happens later when the Enumeration property is read.
                            if ((mViewOnly) && (m2DVector.Count > 0))
                            {
                                m2DVector.RemoveAt(m2DVector.Count - 1);
                            }
                            m2DVector.Add(new KeyValuePair<double, double>(time, value));
                            if (mFifoSize.HasValue && (m2DVector.Count > mFifoSize.Value))
                            {
                                m2DVector.RemoveRange(0, m2DVector.Count - mFifoSize.Value);
                            }
                            if (PushEnumerableUpdate != null)
                            {
                                mVisualizationQueue.Enqueue(time / 1000.0, value);
                                if (!mBusyUpdatingVisualization)
                                {
                                    UpdateVisualizationAsync();
                                }
                            }
                            return (true);
                        }
                }
            }
            return (false);
        }

        /// <summary>
        /// Writes mInterval directly, so the refresh limit applied by the Interval setter is not
        /// used here. Both property notifications are raised afterwards.
        /// </summary>
        public override void ChangeLogUnits(ObdaFen.Core.XCP.CAN.TimestampUnit unit, int interval)
        {
            mTimestampUnit = unit;
            mInterval = interval;
            UpdateProperty("LogUnits");
            UpdateProperty("Interval");
        }

        public override void EnqueueUploadPacket(XCPDataPacket packet)
        {
            // Empty packets are ignored.
            if (packet.IsEmpty)
            {
            }
            else
            {
                // A packet carrying exactly one value's worth of bytes is decoded from offset 0 on
                // its own.
                if (packet.ByteCount == NumberOfDataElements)
                {
                    double newValue;
                    if (InterpretBytes(packet.Data, 0, out newValue))
                    {
                        AddValue(packet.Timestamp, newValue);
                    }
                }
                else if (IsDataPacketPending)
                {
                    //This code gets the earliest packet which was added and grabs data from the passed packet
                    var dataPacket = new XCPDataPacket(DataPackets.First(), packet.Data);
                    // A value split across packets is completed here, e.g. a 4-byte value arriving
                    // as 2 plus 2 bytes is decoded once the merged packet reaches 4. A merged
                    // packet that overshoots the value size is discarded along with the pending
                    // fragments.
                    if (dataPacket.ByteCount == NumberOfDataElements)
                    {
                        double newValue;
                        if (InterpretBytes(dataPacket.Data, 0, out newValue))
                        {
                            AddValue(dataPacket.Timestamp, newValue);
                        }
                        DataPackets.Clear();
                    }
                    else if (dataPacket.ByteCount > NumberOfDataElements)
                    {
                        DataPackets.Clear();
                    }
                }
                else
                {
                    // With nothing pending, a short packet is kept as the first fragment of a
                    // split value.
                    DataPackets.Add(packet);
                }
            }
        }

        public override bool AddValue(KeyValuePair<long, double> value)
        {
            return (AddValue(value.Key, value.Value));
        }

        /// <summary>
        /// Single-byte types ignore byte order and reverseBytes. Multi-byte types decode using
        /// IsLittleEndian and reverseBytes. FLOAT64_IEEE and any type without its own case are
        /// decoded as an IEEE double. Returns false as soon as the helper fails.
        /// </summary>
        public override bool InterpretBytes(byte[] values, int index, out double result, bool reverseBytes = false)
        {
            switch (mMeasurement.Datatype)
            {
                case DATATYPE.SBYTE:
                    {
                        if (!XCPOnCANHelper.InterpretSByte(values, index, out result))
                        {
                            return (false);
                        }
                        break;
                    }
                case DATATYPE.UBYTE:
                    {
                        if (!XCPOnCANHelper.InterpretByte(values, index, out result))
                        {
                            return (false);
                        }
                        break;
                    }
                case DATATYPE.SWORD:
                    {
                        if (!XCPOnCANHelper.InterpretShort(values, index, IsLittleEndian, out result, reverseBytes))
                        {
                            return (false);
                        }
                        break;
                    }
                case DATATYPE.UWORD:
                    {
                        if (!XCPOnCANHelper.InterpretUShort(values, index, IsLittleEndian, out result, reverseBytes))
                        {
                            return (false);
                        }
                        break;
                    }
                case DATATYPE.SLONG:
                    {
                        if (!XCPOnCANHelper.InterpretInt(values, index, IsLittleEndian, out result, reverseBytes))
                        {
                            return (false);
                        }
                        break;
                    }
                case DATATYPE.ULONG:
                    {
                        if (!XCPOnCANHelper.InterpretUInt(values, index, IsLittleEndian, out result, reverseBytes))
                        {
                            return (false);
                        }
                        break;
                    }
                case DATATYPE.FLOAT32_IEEE:
                    {
                        if (!XCPOnCANHelper.InterpretFloatIEEE(values, index, IsLittleEndian, out result, reverseBytes))
                        {
                            return (false);
                        }
                        break;
                    }
                default:
                    {
                        if (!XCPOnCANHelper.InterpretDoubleIEEE(values, index, IsLittleEndian, out result, reverseBytes))
                        {
                            return (false);
                        }
                        break;
                    }
            }
            return (true);
        }

        public override bool Convert(double value, out double result)
        {
            return (mMeasurement.Convert(value, out result));
        }

        /// <summary>
        /// Looks the integer up in the measurement's conversion table and returns only its text, or
        /// null with false when the lookup fails.
        /// </summary>
        public override bool Convert(int value, out string result)
        {
            KeyValuePair<int, string> resultAsEnumValue;
            if (mMeasurement.Convert(value, out resultAsEnumValue))
            {
                result = resultAsEnumValue.Value;
                return (true);
            }
            result = null;
            return (false);
        }

        public override void EnqueueDAQPacket(long timestamp, byte[] payload, bool reverseBytes = false)
        {
            // Payloads too short to reach the start byte, and any payloads while the message is
            // disabled, are ignored.
            if (mIsEnabled && (payload.Length > DAQPayload.StartByte))
            {
                // Values of 8 bytes are not decoded from DAQ payloads.
                if (mNumberOfDataElements < 8) //1,2,4 bytes of data
                {
                    double value;
                    if (InterpretBytes(payload, mDAQPayloadData.StartByte, out value, reverseBytes))
                    {
                        AddValue(timestamp, value);
                    }
                    else
                    {
                        // A payload that cannot be decoded disables the message, so later DAQ
                        // payloads are ignored.
                        IsEnabled = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Reports 1 for every axis when the measurement has no matrix dimensions.
        /// </summary>
        public void GetDimensions(out int x, out int y, out int z)
        {
            x = 1;
            y = 1;
            z = 1;
            if (mMeasurement.MatrixDim.HasValue)
            {
                x = mMeasurement.MatrixDim.Value.X;
                y = mMeasurement.MatrixDim.Value.Y;
                z = mMeasurement.MatrixDim.Value.Z;
            }
        }

             
        /// <summary>
        /// Interface
        /// </summary>
        string IDataModifiableAndExportable<double, double>.Name
        {
            get { return (DisplayName); }
        }
        
        string IDataModifiableAndExportable<double, double>.Interface
        {
            // Same prefix as UniqueId and FullName.
            get { return ("XCPOnCAN"); }
        }
        
        int IDataModifiableAndExportable<double, double>.Count
        { 
            get { return (Count);}
        }
        
        IEnumerable<KeyValuePair<double, double>> IDataModifiableAndExportable<double, double>.Values
        { 
            // Exposes the stored pairs directly, with keys as raw timestamps, unlike the indexer,
            // which scales them by 1/1000.
            get { return (m2DVector);}
        }

        void IDataModifiableAndExportable<double, double>.TrimStart(int numberOfSamples)
        {
            // Works on the same m2DVector exposed through Values.
            m2DVector.TrimStart(numberOfSamples);
        }

        void IDataModifiableAndExportable<double, double>.TrimEnd(int numberOfSamples)
        { 
            m2DVector.TrimEnd(numberOfSamples);
        }
        
        public override bool Equals(Object obj)
        {
            // A Measurement compares equal when it equals the record this message wraps; any other
            // object uses the base comparison.
            if (obj is Measurement)
            {
                return ((obj as Measurement).Equals(mMeasurement));
            }
            return (base.Equals(obj));
        }
        
        public override int GetHashCode()
        {
            return (base.GetHashCode());
        }

        public override string ToString()
        {
            return (FullName);
        }
    }
}
