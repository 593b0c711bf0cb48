/*
 * Stimulates one ECU measurement over XCP on CAN by stepping through a list of values and handing
 * out matching pre-encoded byte arrays. ChangeValues clamps the values to the measurement's limits
 * and calls Update. When connected, Update asks the driver for a short upload of the current ECU
 * value, then rebuilds the default message and one message per value. EnqueueUploadPacket takes
 * that reply, stores it as the new default and rebuilds again. The value and message getters share
 * one pointer, which either wraps around or, in StopAtEnd mode, halts at the last value and
 * disables the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaFen.Core.Extensions;
using ObdaFen.Core.XCP.CAN;
using ObdaFen.Core.XCP.Databases;
using ObdaFen.Core.XCP.Interfaces;
using ObdaFen.Core.Interfaces;
using ObdaFen.Core.Messages;
using ObdaFen.Visualization.History;

namespace ObdaFen.Core.XCP
{
    public class XCPOnCANStimMeasurementMessage : XCPMessage
    {
        /// <summary>
        /// The Interval setter raises smaller values to this, so setting 0 yields 1 ms; the base
        /// constructor also receives it.
        /// </summary>
        public const int MINIMUM_STIM_INTERVAL_MS = 1;
        /// <summary>
        /// Passed to ShortUpload as its second argument whenever the current ECU value is
        /// requested.
        /// </summary>
        public const int DEFAULT_STIM_INTERVAL_MS = 1000;

        private Measurement mMeasurement;

        public override event Action<double, double> PushUpdate;
        public override event Action<IEnumerable<double>, IEnumerable<double>> PushEnumerableUpdate;
        public override event Action<IEnumerable<KeyValuePair<double, double>>> PushVectorUpdate;
        
        /// <summary>
        /// Only RequestDefault changes how EnqueueUploadPacket treats an incoming packet.
        /// </summary>
        private enum StimUploadState
        {
            None,
            RequestDefault,
            Log
        }

        /// <summary>
        /// Holds one encoded message per entry of m1DVector, in the same order, or none at all when
        /// any value fails to encode.
        /// </summary>
        protected List<byte[]> mCANMessages = new List<byte[]>();
        /// <summary>
        /// Shared index into m1DVector and mCANMessages, used by both the value getters and the
        /// message getters.
        /// </summary>
        private int mValuePointer = 0;
        private SimulationMode mSimulationMode = SimulationMode.Restart;
        /// <summary>
        /// Replaced by the clamped ECU value once an accepted upload reply arrives.
        /// </summary>
        private double mDefault = 0.0;
        private byte[] mDefaultMessage = new byte[0];
        /// <summary>
        /// In this class only Reverse takes this lock.
        /// </summary>
        private object mSyncRoot = new object();
        private StimUploadState mUploadState = StimUploadState.None;

        public int Identifier
        {
            // The driver's master-to-slave CAN identifier.
            get { return mDriverReference.MasterToSlaveID; }
        }

        public double Default
        {
            get { return mDefault; }
        }

        public byte[] DefaultMessage
        {
            get { return mDefaultMessage; }
        }

        public override int Interval
        {
            get
            {
                return mInterval;
            }
            set
            {
                mInterval = Math.Max(MINIMUM_STIM_INTERVAL_MS, value);
            }
        }

        public override int Count
        {
            get { return m1DVector.Count; }
        }

        public double Progress
        {
            // Fraction of the values already stepped past; pointer 3 with 4 values gives 0.75, and
            // Max with 1 avoids dividing by zero when the list is empty.
            get { return mValuePointer / Math.Max((double)Count, 1.0); }
        }

        public override bool IsAccessible
        {
            get { return mMeasurement.ECUAddress.HasValue; }
        }

        public override int Address
        {
            get { return mMeasurement.ECUAddress.GetValueOrDefault(0); }
        }

        public override int AddressExtension
        {
            get { return mMeasurement.ECUAddressExtension.GetValueOrDefault(0); }
        }

        public override bool IsLittleEndian
        {
            // MSB_LAST and LITTLE_ENDIAN both count as little endian; every other byte order is
            // treated as big endian.
            get { return mMeasurement.ByteOrder == BYTE_ORDER.MSB_LAST || mMeasurement.ByteOrder == BYTE_ORDER.LITTLE_ENDIAN; }
        }

        /// <summary>
        /// Returns the measurement's bit mask, or 0xFF when it has none.
        /// </summary>
        public override int BitOffset
        {
            get { return mMeasurement.BitMask.GetValueOrDefault(0xFF); }
        }

        public override int NumberOfDataElements
        {
            get
            {
                return GetNumberOfDataElements(mMeasurement.Datatype);
            }
        }

        public bool IsReadOnly
        {
            get { return !mMeasurement.IsReadWrite; }
        }

        public bool CanWrite
        {
            get
            {
                return IsAccessible && !IsReadOnly;
            }
        }

        public object SyncRoot
        {
            get
            {
                return mSyncRoot;
            }
        }

        public override KeyValuePair<double, double> this[int index]
        {
            get { return new KeyValuePair<double, double>(m2DVector[index].Key, m2DVector[index].Value); }
        }

        public override DataType DataType
        {
            get
            {
                // Any datatype not listed below maps to UInt8.
                switch (mMeasurement.Datatype)
                {
                    case DATATYPE.UBYTE:
                        {
                            return DataType.UInt8;
                        }
                    case DATATYPE.SBYTE:
                        {
                            return DataType.Int8;
                        }
                    case DATATYPE.UWORD:
                        {
                            return DataType.UInt16;
                        }
                    case DATATYPE.SWORD:
                        {
                            return DataType.Int16;
                        }
                    case DATATYPE.ULONG:
                        {
                            return DataType.UInt32;
                        }
                    case DATATYPE.SLONG:
                        {
                            return DataType.Int32;
                        }
                    case DATATYPE.FLOAT32_IEEE:
                        {
                            return DataType.Single;
                        }
                    case DATATYPE.FLOAT64_IEEE:
                        {
                            return DataType.Double;
                        }
                    default:
                        {
                            return DataType.UInt8;
                        }
                }
            }
        }

        public override MatrixDim Dimensions
        {
            get { return mMeasurement.MatrixDim.GetValueOrDefault(MatrixDim.Scalar); }
        }

        public override string UniqueId
        {
            // Built from DisplayName, unlike FullName, which is built from the path and name.
            get { return string.Format("XCPOnCAN.{0}", DisplayName); }
        }

        /// <summary>
        /// The base constructor runs first; a null reference then throws before Update can run.
        /// </summary>
        public XCPOnCANStimMeasurementMessage(IXCPDriver driver, Measurement reference) : base(driver, MINIMUM_STIM_INTERVAL_MS)
        {
            mMeasurement = reference;

            if (mMeasurement == null)
            {
                throw new ArgumentNullException("XCP Reference must not be null!");
            }

            Update();
        }

        /// <summary>
        /// The upload request is sent before the messages are rebuilt from the current mDefault.
        /// When the reply reaches EnqueueUploadPacket, that method calls Update again with the new
        /// default.
        /// </summary>
        private void Update()
        {
            if (mDriverReference.IsConnected)
            {
                mUploadState = StimUploadState.RequestDefault;
                mDriverReference.ShortUpload(this, DEFAULT_STIM_INTERVAL_MS);
            }

            mCANMessages.Clear();
            byte[] message;

            // If encoding fails, the default message becomes empty rather than keeping stale
            // bytes.
            if (XCPOnCANHelper.GetBytes(mMeasurement.Datatype, Saturate(mDefault), IsLittleEndian, out message, false))
            {
                mDefaultMessage = message;
            }
            else
            {
                mDefaultMessage = new byte[0];
            }

            foreach (var value in m1DVector)
            {
                if (XCPOnCANHelper.GetBytes(mMeasurement.Datatype, Saturate(value), IsLittleEndian, out message, false))
                {
                    // Clone keeps each stored entry as a separate array, independent of the out
                    // buffer.
                    mCANMessages.Add(message.Clone() as byte[]);
                }
                else
                {
                    // One failing value discards every message, so mCANMessages never holds a
                    // partial list whose indices would disagree with m1DVector.
                    mCANMessages.Clear();
                    break;
                }
            }
        }

        private double Saturate(double value)
        {
            // Clamps to the measurement limits; with limits 0 to 100, an input of 150 becomes 100
            // and -5 becomes 0.
            return Math.Max(mMeasurement.LowerLimit, Math.Min(value, mMeasurement.UpperLimit));
        }

        /// <summary>
        /// Clamps the list in place and returns that same list; a null list is returned as null.
        /// </summary>
        private List<double> Saturate(List<double> values)
        {
            if (values != null)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    values[i] = Saturate(values[i]);
                }
            }

            return values;
        }

        /// <summary>
        /// Null input is ignored and the old values stay. Otherwise the pointer is kept if it is
        /// still in range, so a running stimulation continues at the same index; an empty list
        /// resets it to 0.
        /// </summary>
        public void ChangeValues(IEnumerable<double> values)
        {
            if (values != null)
            {
                m1DVector.Clear();
                m1DVector.AddRange(Saturate(values.ToList()));
                if (mValuePointer >= Count)
                {
                    mValuePointer = 0;
                }
                Update();
            }
        }

        public double GetCurrentValueOrDefault()
        {
            if (Count > 0 && mValuePointer < Count)
            {
                return m1DVector[mValuePointer];
            }

            return mDefault;
        }

        public byte[] GetCurrentMessageOrDefault()
        {
            // Compares against mCANMessages.Count, so when encoding failed and the list is empty,
            // the default message is returned.
            if (mValuePointer < mCANMessages.Count)
            {
                return mCANMessages[mValuePointer];
            }

            return mDefaultMessage;
        }

        /// <summary>
        /// Returns the value at the pointer, then advances it. With 3 values and the pointer at 2,
        /// the new index is 0; in Restart mode it wraps. In StopAtEnd mode, 0 &lt;= 2 restores the
        /// pointer to 2 and sets IsEnabled false, so this call and every later one return the last
        /// value. With a single value, StopAtEnd stops after the first call.
        /// </summary>
        public double GetNextValueOrDefault()
        {
            if (mValuePointer < Count)
            {
                int lastValuePointer = mValuePointer;
                mValuePointer = (mValuePointer + 1) % Count;

                switch (mSimulationMode)
                {
                    case SimulationMode.StopAtEnd:
                        {
                            if (mValuePointer <= lastValuePointer)
                            {
                                mValuePointer = lastValuePointer;
                                IsEnabled = false;
                            }

                            break;
                        }
                }

                return m1DVector[lastValuePointer];
            }

            return mDefault;
        }

        public byte[] GetNextMessageOrDefault()
        {
            if (mValuePointer < mCANMessages.Count)
            {
                int lastValuePointer = mValuePointer;
                // mCANMessages is either empty or as long as m1DVector, so taking the index modulo
                // Count stays in range. Both Next methods advance the same pointer, so calling
                // both in one step skips a value.
                mValuePointer = (mValuePointer + 1) % Count;

                switch (mSimulationMode)
                {
                    case SimulationMode.StopAtEnd:
                        {
                            if (mValuePointer <= lastValuePointer)
                            {
                                mValuePointer = lastValuePointer;
                                IsEnabled = false;
                            }
                            
                            break;
                        }
                }

                return mCANMessages[lastValuePointer];
            }

            return mDefaultMessage;
        }

        /// <summary>
        /// Only resets the pointer; it does not set IsEnabled back to true.
        /// </summary>
        public void Restart()
        {
            mValuePointer = 0;
        }

        /// <summary>
        /// The pointer is not moved, so with 4 values and the pointer at 1, it now addresses what
        /// used to be index 2.
        /// </summary>
        public void Reverse()
        {
            lock(SyncRoot)
            {
                m1DVector.Reverse();
                Update();
            }
        }

        /// <summary>
        /// Stimulation values come only through ChangeValues, so incoming samples are always
        /// rejected.
        /// </summary>
        public override bool AddValue(long time, double value)
        {
            return false;
        }

        public override bool AddValue(KeyValuePair<long, double> value)
        {
            return false;
        }

        /// <summary>
        /// reverseBytes is forwarded only to the multi-byte readers; any datatype not listed,
        /// FLOAT64_IEEE included, is read as an IEEE double.
        /// </summary>
        public override bool InterpretBytes(byte[] values, int index, out double result, bool reverseBytes = false)
        {
            switch (mMeasurement.Datatype)
            {
                case DATATYPE.SBYTE:
                    return XCPOnCANHelper.InterpretSByte(values, index, out result);
                case DATATYPE.UBYTE:
                    return XCPOnCANHelper.InterpretByte(values, index, out result);
                case DATATYPE.SWORD:
                    return XCPOnCANHelper.InterpretShort(values, index, IsLittleEndian, out result, reverseBytes);
                case DATATYPE.UWORD:
                    return XCPOnCANHelper.InterpretUShort(values, index, IsLittleEndian, out result, reverseBytes);
                case DATATYPE.SLONG:
                    return XCPOnCANHelper.InterpretInt(values, index, IsLittleEndian, out result, reverseBytes);
                case DATATYPE.ULONG:
                    return XCPOnCANHelper.InterpretUInt(values, index, IsLittleEndian, out result, reverseBytes);
                case DATATYPE.FLOAT32_IEEE:
                    return XCPOnCANHelper.InterpretFloatIEEE(values, index, IsLittleEndian, out result, reverseBytes);
                default:
                    return XCPOnCANHelper.InterpretDoubleIEEE(values, index, IsLittleEndian, out result, reverseBytes);
            }
        }

        public override bool Convert(double value, out double result)
        {
            return mMeasurement.Convert(value, out result);
        }

        /// <summary>
        /// Maps an integer to its text through the measurement's conversion and sets result to null
        /// on failure.
        /// </summary>
        public override bool Convert(int value, out string result)
        {
            KeyValuePair<int, string> pair;

            if (mMeasurement.Convert(value, out pair))
            {
                result = pair.Value;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Packets that arrive in any state other than RequestDefault are ignored.
        /// </summary>
        public override void EnqueueUploadPacket(XCPDataPacket packet)
        {
            switch (mUploadState)
            {
                case StimUploadState.RequestDefault:
                    {
                        // valid response?
                        if (!packet.IsEmpty && NumberOfDataElements < 8 && packet.ByteCount == NumberOfDataElements)
                        {
                            // Reached only for a non-empty reply whose byte count equals
                            // NumberOfDataElements, and only when that count is below 8.
                            double value;

                            if (InterpretBytes(packet.Data, 0, out value, false))
                            {
                                // Clamping keeps the default within limits; Update then re-encodes
                                // the default and every per-value message.
                                mDefault = Saturate(value);
                                Update();
                            }
                        }

                        // evaluated
                        mUploadState = StimUploadState.None;

                        // The state has already been reset to None, even for a rejected reply, so
                        // a later packet is not taken as the default.
                        break;
                    }
            }
        }

        public override void EnqueueDAQPacket(long timestamp, byte[] payload, bool reverseBytes = false)
        {

        }

        public override void ChangeLogUnits(TimestampUnit unit, int interval)
        {

        }

        /// <summary>
        /// Sends the same request as Update but rebuilds nothing yet; the rebuild happens when the
        /// reply is handled. Does nothing while disconnected.
        /// </summary>
        public void SetDefaultToCurrent()
        {
            if (mDriverReference.IsConnected)
            {
                mUploadState = StimUploadState.RequestDefault;
                mDriverReference.ShortUpload(this, DEFAULT_STIM_INTERVAL_MS);
            }
        }

        public override ControlBindingDirection Direction
        {
            get
            {
                return IsReadOnly ? ControlBindingDirection.OneWay : ControlBindingDirection.TwoWay;
            }
        }

        public override string FullName
        {
            get
            {
                // Pipe separators in the path become dots; path "A|B" and name "X" give
                // "XCPOnCAN.A.B.X".
                return string.Format("XCPOnCAN.{0}.{1}", mMeasurement.Path.Replace('|', '.'), mMeasurement.Name);
            }
        }

        public override bool GetSampleTime(out double hz)
        {
            hz = 0.0;

            if (mInterval > 0)
            {
                // Converts the millisecond interval to a rate; 1 ms gives 1000 Hz and 1000 ms
                // gives 1 Hz.
                hz = 1.0 / (mInterval / 1000.0);
            }

            return hz > 0.0;
        }

        public override bool GetValue(ValueDescription type, out object value)
        {
            value = null;
            return false;
        }

        public override bool GetValue(out List<KeyValuePair<double, double>> value)
        {
            value = null;
            return false;
        }

        /// <summary>
        /// Hands out the live value list, so edits made by a caller change the values without
        /// re-encoding the messages until Update runs.
        /// </summary>
        public override bool GetValue(out List<double> value)
        {
            value = m1DVector;
            return true;
        }

        public override bool GetValue(out string value)
        {
            value = null;
            return false;
        }

        public override bool GetValue(out KeyValuePair<int, string> value)
        {
            value = new KeyValuePair<int, string>();
            return false;
        }

        public override bool GetValue(out double value)
        {
            value = 0.0;
            return false;
        }

        public override string Name
        {
            // The display identifier is used when it is not blank; otherwise the measurement name
            // is used.
            get { return !string.IsNullOrWhiteSpace(mMeasurement.DisplayIdentifier) ? mMeasurement.DisplayIdentifier : mMeasurement.Name; }
        }

        public override void SetValue(ValueDescription type, object value)
        {

        }

        public override void SetValue(object value)
        {

        }

        public override bool Supports(ValueDescription type)
        {
            // True for any flag combination that includes Scalar.
            return (type & ValueDescription.Scalar) != 0;
        }

        public override ValueDescription ValueDescription
        {
            get
            {
                return ValueDescription.Scalar;
            }
            // Assignments are ignored, so the getter always reports Scalar.
            set
            {

            }
        }
    }
}
