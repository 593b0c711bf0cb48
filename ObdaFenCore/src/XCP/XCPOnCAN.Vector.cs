/*
 * Logs an XCP measurement that is an array or matrix, reading one element at a time and keeping
 * (index, value) pairs. Raw bytes arrive as upload packets, which EnqueueUploadPacket may join
 * from two pieces, or as DAQ payloads. Both paths decode through InterpretBytes, using the
 * measurement's datatype and byte order, and pass the result to AddValue. AddValue converts the
 * value, stores it at the current element index and advances that index, and Address follows it so
 * the next read targets the next element. Once the last element arrives the whole buffer is
 * appended to the series and a thread-pool worker pushes queued points to subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;

using ObdaFen.Core.Messages;
using ObdaFen.Core.Configuration;
using ObdaFen.Core.Interfaces;

using ObdaFen.Common.Interfaces;

namespace ObdaFen.Core.XCP
{
    public class XCPOnCANVectorLogMessage : XCPMessage, IDataModifiableAndExportable<double, double>
    {
        #region Fields

        protected Measurement mMeasurement;
        /// <summary>
        /// Element slot the next sample fills; it runs from 0 to mTotalNumberOfElements - 1 and
        /// wraps to 0 once a full matrix has been received.
        /// </summary>
        private int mIndex;
        private int mTotalNumberOfElements;
        /// <summary>
        /// Holds one complete pass over the matrix; its entries are copied into m2DVector only when
        /// the last slot is written.
        /// </summary>
        private KeyValuePair<double, double>[] mUploadVector;

        #endregion

        #region Events

        public override event Action<double, double> PushUpdate;
        public override event Action<IEnumerable<double>, IEnumerable<double>> PushEnumerableUpdate;
        public override event Action<IEnumerable<KeyValuePair<double, double>>> PushVectorUpdate;

        #endregion

        #region Properties

        public override int Interval 
        { 
            get 
            {
                return mInterval;
            }
            // A measurement limit applies only when MaxRefresh is given in the time domain and
            // yields a millisecond rate. The smaller of that rate and the requested value wins,
            // e.g. limit 100 with request 50 gives 50, with request 200 gives 100. When MaxRefresh
            // is present but not in the time domain, the assignment leaves mInterval unchanged.
            set
            {
                if (mMeasurement.MaxRefresh.HasValue)
                {
                    if (mMeasurement.MaxRefresh.Value.IsInTimeDomain)
                    {
                        if (mMeasurement.MaxRefresh.Value.GetMaxMillisecondRefreshRate(ref mInterval))
                        {
                            mInterval = Math.Min(mInterval, value);
                        }
                    }
                }
                else
                {
                    mInterval = value;
                }
            }
        }
        /// <summary>
        /// Every description except Vector1D counts the 2D series.
        /// </summary>
        public override int Count { get { switch(mSupportedValueDescription) {
                                            case ValueDescription.Vector1D: return this.Vector1D.Count;
                                            case ValueDescription.Vector2D: return this.Vector2D.Count;
                                            case ValueDescription.Enumeration: return this.Vector2D.Count;
                                            case ValueDescription.Scalar: return this.Vector2D.Count;  
                                            default: return 1;
                                        }}}
        public double UpperLimit { get { return mMeasurement.UpperLimit; } }
        public double LowerLimit { get { return mMeasurement.LowerLimit; } }
        public string Annotation { get { return mMeasurement.Annotation.HasValue ? mMeasurement.Annotation.Value.Text : mMeasurement.LongIdentifier; } }
        public override bool IsLittleEndian 
        {
            get
            { 
                // MSB_LAST and LITTLE_ENDIAN both mean the least significant byte comes first.
                return mMeasurement.ByteOrder == BYTE_ORDER.MSB_LAST || 
                    mMeasurement.ByteOrder == BYTE_ORDER.LITTLE_ENDIAN;
            }
        }

        public override bool IsAccessible
        {
            get { return mMeasurement.ECUAddress.HasValue; }
        }

        public override int Address
        {
            get
            {
                // Element size times mIndex moves the read address to the element to be fetched
                // next, e.g. ECU address 0x1000, offset 0, index 3 and 4-byte elements give
                // 0x100C. A missing ECU address counts as 0.
                return mMeasurement.ECUAddress.GetValueOrDefault(0) + mAddressOffset +
                    (mIndex * NumberOfDataElements);
            }
        }

        public override int AddressExtension
        {
            get { return mMeasurement.ECUAddressExtension.GetValueOrDefault(0); }
        }

        public override int BitOffset
        {
            // With no bit mask defined, 255 is returned.
            get { return mMeasurement.BitMask.GetValueOrDefault(255); }
        }

        public override int NumberOfDataElements
        {
            get
            {
                return GetNumberOfDataElements(mMeasurement.Datatype);
            }
        }

        protected override KeyValuePair<int, string> Enumeration
        {
            get
            {
                KeyValuePair<int, string> pair;
                // RecentValue is clamped into [LowerLimit, UpperLimit] and truncated to int before
                // the table lookup, e.g. limits 0 and 3 turn 7.6 into 3 and 2.9 into 2. A missing
                // value or a failed lookup yields (-1, "N/A"). The result is stored through the
                // setter so base.Enumeration always holds the last lookup.
                if (HasValues && mMeasurement.Convert((int)Math.Max(LowerLimit, Math.Min(RecentValue, UpperLimit)), out pair))
                {
                    Enumeration = pair;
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

        public bool IsScalar { get { return !mMeasurement.MatrixDim.HasValue || (mMeasurement.MatrixDim.Value.IsScalar); } }

        public override KeyValuePair<double, double> this[int index]
        {
            // Keys are scaled by 0.001 on the way out, e.g. a stored key of 250 reads as 0.25.
            get { return new KeyValuePair<double, double>(m2DVector[index].Key * 0.001, m2DVector[index].Value); }
        }

        public override DynamicDAQList DAQList 
        {
            get { return mDAQList; }
            // Only on-demand DAQ lists are taken up; any other list is ignored, though property
            // notifications still fire.
            set 
            {
                if (Driver.IsOnDemandDAQList(value))
                {
                    // Utilize dynamically allocated on-demand list
                    // Note! Only one dynamic DAQ list is available for all messages.
                    Driver.AddActiveLogMessage(Name, value.ListNumber, mAddressOffset, true);
                    mDAQList = value;
                    this.Mode = BindableMessageMode.OnDemand;
                    Interval = Driver.OnDemandLogRate;
                }

                UpdateAllProperties();
            }
        }

        public override IEnumerable<DynamicDAQList> DaqLists
        {
            get
            {
                // Only on-demand lists are offered, matching what the DAQList setter accepts;
                // ToList evaluates the filter once.
                var daqLists = from daqList in base.DaqLists where Driver.IsOnDemandDAQList(daqList) select daqList;
                return daqLists.ToList();
            }
        }

        public override ObdaFen.Core.Messages.DataType DataType
        {
            get
            {
                switch (mMeasurement.Datatype)
                {
                    case DATATYPE.UBYTE: return DataType.UInt8;
                    case DATATYPE.SBYTE: return DataType.Int8;
                    case DATATYPE.UWORD: return DataType.UInt16;
                    case DATATYPE.SWORD: return DataType.Int16;
                    case DATATYPE.ULONG: return DataType.UInt32;
                    case DATATYPE.SLONG: return DataType.Int32;
                    case DATATYPE.FLOAT32_IEEE: return DataType.Single;
                    case DATATYPE.FLOAT64_IEEE: return DataType.Double;
                    // Datatypes not listed above are reported as UInt8.
                    default: return DataType.UInt8;
                }
            }
        }

        public override MatrixDim Dimensions
        {
            // A measurement without matrix dimensions is reported as a scalar.
            get { return mMeasurement.MatrixDim.GetValueOrDefault(MatrixDim.Scalar); }
        }

        public override string UniqueId { get { return string.Format("XCPOnCAN.{0}", DisplayName); } }

        #endregion

        #region Constructor
        /// <summary>
        /// The measurement must carry matrix dimensions, since mTotalNumberOfElements is read from
        /// MatrixDim.Value, which throws InvalidOperationException on an empty nullable.
        /// </summary>
        public XCPOnCANVectorLogMessage(Measurement measurement, ObdaFen.Core.XCP.Interfaces.IXCPDriver driver, int addressOffset = 0)
                : base(driver, 1)
        {
            if (measurement == null)
            {
                throw new ArgumentNullException("Measurement cannot be null!");
            }

            if (driver == null)
            {
                throw new ArgumentException("No available XCP CAN driver!");
            }

            mAddressOffset = addressOffset;
            mMeasurement = measurement;
            // The driver's on-demand list is taken as the default without registering this message
            // with the driver; the DAQList setter does that registration.
            mDAQList = driver.OnDemandDaqList;

            mSupportedValueDescription = ValueDescription.Vector2D;
            mIndex = 0;
            mTotalNumberOfElements = mMeasurement.MatrixDim.Value.TotalNumberOfElements;
            mUploadVector = new KeyValuePair<double, double>[mTotalNumberOfElements];
            // Each new log starts filling the upload buffer from element 0.
            this.LogStart += OnLogStart;
        }

        private void Initialize()
        {
            if (mMeasurement.MatrixDim.HasValue && mMeasurement.MatrixDim.Value.X > 1 && mMeasurement.MatrixDim.Value.Y == 1 &&
                mMeasurement.MatrixDim.Value.Z <= 1)
            {
                mSupportedValueDescription = ValueDescription.Vector2D;
            }

            else if (mMeasurement.MatrixDim.HasValue && mMeasurement.MatrixDim.Value.X > 1 && mMeasurement.MatrixDim.Value.Y > 1 &&
                mMeasurement.MatrixDim.Value.Z <= 1)
            {
                mSupportedValueDescription = ValueDescription.Vector2D;
            }

            else if (mMeasurement.ConversionType == CONVERSION_TYPE.TAB_VERB)
            {
                mSupportedValueDescription = ValueDescription.Enumeration;
            }

            else
            {
                mSupportedValueDescription = ValueDescription.Scalar;
            }
        }

        private void OnLogStart()
        {
            mIndex = 0;
        }

        #endregion

        #region Public Methods

        #region From IControlBinding

        public override ControlBindingDirection Direction
        {
            get { return mMeasurement.IsReadWrite ? ControlBindingDirection.TwoWay : ControlBindingDirection.OneWay; }
        }

        public override string FullName
        {
            // '|' separators in the measurement path become dots, e.g. path "A|B" and name "x"
            // give "XCPOnCAN.A.B.x".
            get { return string.Format("XCPOnCAN.{0}.{1}", mMeasurement.Path.Replace('|', '.'), mMeasurement.Name); }
        }

        public override bool GetSampleTime(out double hz)
        {
            hz = 0;
            if (mInterval > 0)
            {
                // Converts the millisecond interval to a rate, e.g. 20 ms gives 50 Hz; an interval
                // of 0 or less leaves hz at 0 and returns false.
                hz = 1 / (mInterval / 1000.0);
            }

            return hz > 0;
        }

        public override bool GetValue(ObdaFen.Core.Interfaces.ValueDescription type, out object value)
        {
            value = null;
            // The request must equal the supported description exactly; the result is true only
            // when the matching overload produced a non-null value.
            if(mSupportedValueDescription == type)
            {
                switch(mSupportedValueDescription)
                {
                    case ValueDescription.Scalar:
                        {
                            double scalarValue;
                            if(GetValue(out scalarValue))
                            {
                                value = scalarValue;
                            }
                        }
                        break;
                    case ValueDescription.Enumeration:
                        {
                            KeyValuePair<int, string> enumValue;
                            if(GetValue(out enumValue))
                            {
                                value = enumValue;
                            }
                        }
                        break;
                    case ValueDescription.Vector1D:
                        {
                            List<double> vector1D;
                            if(GetValue(out vector1D))
                            {
                                value = vector1D;
                            }
                        }
                        break;
                    case ValueDescription.Vector2D:
                        {
                            List<KeyValuePair<double,double>> vector2D;
                            if (GetValue(out vector2D))
                            {
                                value = vector2D;
                            }
                        }
                        break;
                }
            }
            return value != null;
        }

        public override bool GetValue(out List<KeyValuePair<double, double>> value)
        {
            value = Vector2D;
            return true;
        }

        public override bool GetValue(out List<double> value)
        {
            if (mSupportedValueDescription == ValueDescription.Vector1D)
            {
                value = Vector1D;
                return true;
            }

            value = null;
            return false;
        }

        public override bool GetValue(out string value)
        {
            value = null;
            return false;
        }

        public override bool GetValue(out KeyValuePair<int,string> value)
        {
            if(mSupportedValueDescription == ValueDescription.Enumeration)
            {
                value = this.Enumeration;
                return true;
            }

            value = default(KeyValuePair<int, string>);
            return false;
        }

        public override bool GetValue(out double value)
        {
            // A scalar reading is returned only while the message is enabled; AddValue clears
            // IsEnabled when conversion fails.
            if (mSupportedValueDescription == ValueDescription.Scalar && IsEnabled)
            {
                value = RecentValue;
                return true;
            }
                
            value = 0.0;
            return false;
        }        

        public override string Name
        {
            get
            {
                return !string.IsNullOrWhiteSpace(mMeasurement.DisplayIdentifier) ?
                    mMeasurement.DisplayIdentifier : mMeasurement.Name;
            }
        }

        public override void SetValue(ValueDescription type, object value)
        {
            if(mMeasurement.IsReadWrite && type == mSupportedValueDescription)
            {
            }
        }

        public override void SetValue(object value)
        {
            if(mMeasurement.IsReadWrite)
            {
            }
        }

        public override bool Supports(ObdaFen.Core.Interfaces.ValueDescription type)
        {
            switch(mSupportedValueDescription)
            {
                // Descriptions are tested as bit flags: a scalar or enumeration message also
                // accepts any request that includes the Vector2D flag. Other descriptions need an
                // exact match.
                case ValueDescription.Scalar: return (type & ValueDescription.Vector2D) != 0 || (type & ValueDescription.Scalar) != 0;
                case ValueDescription.Enumeration: return (type & ValueDescription.Vector2D) != 0 || (type & ValueDescription.Enumeration) != 0;
            }

            return mSupportedValueDescription == type;
        }

        public override ObdaFen.Core.Interfaces.ValueDescription ValueDescription
        {
            get { return mSupportedValueDescription; }
            set
            {
            }
        }

        private void UpdateVisualizationAsync()
        {
            // The busy flag is set before the work item is queued so a full upload finishing
            // meanwhile does not start a second worker; the worker clears it when it is done.
            mBusyUpdatingVisualization = true;
            mVisualizationQueue.SwitchQueueAndHold();
            ThreadPool.QueueUserWorkItem(UpdateVisualizationOnAnotherThread);
        }

        /// <summary>
        /// The time argument is not stored; each converted value is keyed by its element index
        /// instead. Nothing is recorded unless the message is enabled and works as Vector2D.
        /// </summary>
        public override bool AddValue(long time, double value)
        {
            if (IsEnabled)
            {
                switch (mSupportedValueDescription)
                {
                    case ValueDescription.Vector2D:
                        {
                            // value is overwritten with the converted physical value. A failed
                            // conversion disables the message, so later samples are dropped until
                            // IsEnabled is set again.
                            if (mMeasurement.Convert(value, out value))
                            {
                                Trace.TraceInformation("Successful conversion of {0} at index {1}.", Name, mIndex);
                                mUploadVector[mIndex] = new KeyValuePair<double, double>(mIndex, value);
                                if (PushEnumerableUpdate != null)
                                {
                                    // Points are queued for visualization only while someone
                                    // listens for enumerable updates.
                                    mVisualizationQueue.Enqueue(mIndex, value);
                                }

                                // With 4 elements, samples land at indexes 0 to 3; the fourth
                                // sample raises mIndex to 4, which wraps it to 0 and commits the
                                // buffer.
                                if (++mIndex >= mTotalNumberOfElements)
                                {
                                    mIndex = 0;
                                    // In view-only mode the series keeps just the latest full
                                    // matrix; otherwise each pass is appended after the previous
                                    // ones.
                                    if (mViewOnly)
                                    {
                                        m2DVector.Clear();
                                    }
                                    // The buffer holds KeyValuePair structs, so the series gets
                                    // copies that later writes to mUploadVector do not change.
                                    m2DVector.AddRange(mUploadVector);
                                    if (this.PushEnumerableUpdate != null && !mBusyUpdatingVisualization)
                                    {
                                        UpdateVisualizationAsync();
                                    }
                                }

                                return true;
                            }

                            else
                            {
                                IsEnabled = false;
                                return false;
                            }
                        }
                }

            }

            return false;
        }

        /// <summary>
        /// The interval is written directly, so the MaxRefresh limit in the Interval setter is not
        /// applied here.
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
            // An empty packet is ignored and leaves any pending piece in place.
            if (packet.IsEmpty)
            {
                return;
            }

            else if (packet.ByteCount == NumberOfDataElements)
            {
                double result;
                if (InterpretBytes(packet.Data, 0, out result, false))
                {
                    AddValue(packet.Timestamp, result);
                }
            }

            else if (IsDataPacketPending)
            {
                // A packet arriving while a piece is pending is joined with the first pending
                // packet, e.g. a 4-byte ULONG sent as 3 bytes then 1 byte completes here.
                XCPDataPacket combinedPackage =
                    new XCPDataPacket(DataPackets.First(), packet.Data);
                if (combinedPackage.ByteCount == NumberOfDataElements)
                {
                    DataPackets.Clear();
                    double result;
                    if (InterpretBytes(combinedPackage.Data, 0, out result, false))
                    {
                        AddValue(combinedPackage.Timestamp, result);
                    }
                }

                else if (combinedPackage.ByteCount > NumberOfDataElements)
                {
                    DataPackets.Clear();
                }
            }

            else
            {
                // With nothing pending, a packet whose size differs from the element size is kept
                // as the first piece of a split value.
                DataPackets.Add(packet);
            }
        }

        public override bool AddValue(KeyValuePair<long, double> value)
        {
            return AddValue(value.Key, value.Value);
        }

        public override bool InterpretBytes(byte[] values, int index, out double result, bool reverseBytes = false)
        {
            // Signed and unsigned 8-bit types ignore byte order; wider types use IsLittleEndian
            // plus the optional reversal. Any datatype not listed, including FLOAT64_IEEE, is read
            // as an IEEE double.
            switch(mMeasurement.Datatype)
            {
                case DATATYPE.SBYTE: if (!CAN.XCPOnCANHelper.InterpretSByte(values, index, out result)) { return false; }
                    break;
                case DATATYPE.UBYTE: if (!CAN.XCPOnCANHelper.InterpretByte(values, index, out result)) { return false; }
                    break;
                case DATATYPE.SWORD: if (!CAN.XCPOnCANHelper.InterpretShort(values, index, IsLittleEndian, out result, reverseBytes)) { return false; }
                    break;
                case DATATYPE.UWORD: if (!CAN.XCPOnCANHelper.InterpretUShort(values, index, IsLittleEndian, out result, reverseBytes)) { return false; }
                    break;
                case DATATYPE.SLONG: if (!CAN.XCPOnCANHelper.InterpretInt(values, index, IsLittleEndian, out result, reverseBytes)) { return false; }
                    break;
                case DATATYPE.ULONG: if (!CAN.XCPOnCANHelper.InterpretUInt(values, index, IsLittleEndian, out result, reverseBytes)) { return false; }
                    break;
                case DATATYPE.FLOAT32_IEEE: if (!CAN.XCPOnCANHelper.InterpretFloatIEEE(values, index, IsLittleEndian, out result, reverseBytes)) { return false; }
                    break;
                default: if (!CAN.XCPOnCANHelper.InterpretDoubleIEEE(values, index, IsLittleEndian, out result, reverseBytes)) { return false; }
                    break;
            }

            return true;
        }

        public override bool Convert(double value, out double result)
        {
            return mMeasurement.Convert(value, out result);
        }

        public override bool Convert(int value, out string result)
        {
            KeyValuePair<int, string> pair;
            // Looks the key up in the measurement's conversion table and returns only the text
            // part of the pair.
            if (mMeasurement.Convert(value, out pair))
            {
                result = pair.Value;
                return true;
            }
            
            result = null;
            return false;
        }

        public override void EnqueueDAQPacket(long timestamp, byte[] payload, bool reverseBytes = false)
        {
            // The payload must reach past DAQPayload.StartByte, where the element's bytes begin.
            if (IsEnabled && payload != null && payload.Length > DAQPayload.StartByte)
            {
                // Elements of 8 or more bytes are skipped on this path; a failed decode of a
                // smaller element disables the message.
                if (NumberOfDataElements < 8)
                {
                    double result;
                    if (InterpretBytes(payload, DAQPayload.StartByte, out result, reverseBytes))
                    {
                        AddValue(timestamp, result);
                    }
                    else
                    {
                        IsEnabled = false;
                    }
                }
            }
        }

        public void GetDimensions(out int x, out int y, out int z)
        {
            // Each axis defaults to 1 when the measurement has no matrix dimensions.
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

        #endregion

        #endregion

        #region Overridden Methods

        public override bool Equals(object obj)
        {
            // Comparing against a Measurement matches when it equals the wrapped measurement, so
            // the message can be found by its measurement.
            if (obj is Measurement)
            {
                return ((Measurement)obj).Equals(mMeasurement);
            }

            else
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return FullName;
        }

        #endregion

        #region Explicitly Implemented

        #region From IDataModifiableAndExportable

        string IDataModifiableAndExportable<double, double>.Name { get { return DisplayName; } }

        string IDataModifiableAndExportable<double, double>.Interface { get { return "XCPOnCAN"; } }

        int IDataModifiableAndExportable<double, double>.Count { get { return Count; } }

        IEnumerable<KeyValuePair<double, double>> IDataModifiableAndExportable<double, double>.Values
        {
            // The live series is exposed, so exporters see later appends and trims.
            get { return m2DVector; }
        }

        void IDataModifiableAndExportable<double, double>.TrimStart(int numberOfSamples)
        {
            m2DVector.TrimStart(numberOfSamples);
        }

        void IDataModifiableAndExportable<double, double>.TrimEnd(int numberOfSamples)
        {
            m2DVector.TrimEnd(numberOfSamples);
        }

        #endregion

        #endregion

        #region Updater

        private void UpdateVisualizationOnAnotherThread(object state)
        {
            IEnumerable<double> xValues = null, yValues = null;
            // Drains held batches to subscribers, clearing each one after it is pushed, until the
            // visualization queue reports empty; only then is the busy flag released so AddValue
            // can start another worker.
            while (true)
            {
                if (mVisualizationQueue.EmptyHoldQueue(out xValues, out yValues))
                {
                    if (this.PushEnumerableUpdate != null)
                    {
                        PushEnumerableUpdate(xValues, yValues);
                    }

                    mVisualizationQueue.ClearHoldQueue();
                }

                if (mVisualizationQueue.IsEmpty)
                {
                    break;
                }
            }
            mBusyUpdatingVisualization = false;
        }
        #endregion

    }
}
