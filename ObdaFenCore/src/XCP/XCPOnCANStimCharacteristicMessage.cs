/*
 * Stimulates one scalar calibration value of an ECU by stepping through a list of physical values.
 * ChangeValues clamps the list to the characteristic's limits and calls Update, which converts
 * each value and a default with ConvertBack into byte arrays. The GetNext methods read list and
 * arrays through one shared pointer, wrapping in Restart mode and stopping and disabling in
 * StopAtEnd mode. ECU reads go through the driver's ShortUpload; EnqueueUploadPacket takes the
 * reply and, by upload state, either makes it the new default or raises ValueUpdate. SetValue
 * writes one value straight to ECU memory.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;


using ObdaFen.Core.XCP.CAN;

namespace ObdaFen.Core.XCP
{
    public class XCPOnCANStimCharacteristicMessage : XCPMessage
    {
        #region Constants

        /// <summary>
        /// Floor for Interval: the setter raises any smaller value, such as 0 or -5, to this.
        /// </summary>
        public const int MINIMUM_STIM_INTERVAL_MS = 1;
        /// <summary>
        /// Also passed to ShortUpload as its second argument whenever the current ECU value is
        /// requested.
        /// </summary>
        public const int DEFAULT_STIM_INTERVAL_MS = 1000;

        #endregion

        #region Private members

        /// <summary>
        /// One raw byte array per entry of m1DVector, in the same order; left empty when any value
        /// fails to convert, so the message getters fall back to mDefaultMessage.
        /// </summary>
        protected List<byte[]> mCANMessages = new List<byte[]>(); // The CAN messages

        /// <summary>
        /// Shared position for both the value getters and the message getters; calling one of each
        /// in a step advances it twice.
        /// </summary>
        private int mValuePointer = 0;
        /// <summary>
        /// The GetNext switches handle Restart, which keeps cycling, and StopAtEnd, which halts on
        /// the last entry.
        /// </summary>
        private Core.Messages.SimulationMode mSimulationMode = Core.Messages.SimulationMode.Restart;
        
        /// <summary>
        /// Physical value used when the list is empty or exhausted; replaced by a clamped uploaded
        /// ECU value.
        /// </summary>
        private double mDefault = 0.0;
        private Byte[] mDefaultMessage = new Byte[0];

        private Object mSyncRoot = new Object();

        /// <summary>
        /// Tells EnqueueUploadPacket what the next upload reply is for.
        /// </summary>
        private StimUploadState mUploadState = StimUploadState.None;

        /// <summary>
        /// Set once in the constructor from the FunctionValues datatype; upload replies are
        /// accepted only when their byte count equals it.
        /// </summary>
        private int mNumberOfElements = 0;

        private Characteristic mCharacteristic;

        /// <summary>
        /// Last value decoded from an upload reply; InterpretBytes writes it directly as its out
        /// target.
        /// </summary>
        private double mCurrentValue = 0.0;

        #endregion

        public override event Action<double, double> PushUpdate;
        public override event Action<IEnumerable<double>, IEnumerable<double>> PushEnumerableUpdate;
        public override event Action<IEnumerable<KeyValuePair<double, double>>> PushVectorUpdate;

        public event XCPMessageValueUpdateHandler ValueUpdate;

        /// <summary>
        /// RequestDefault marks a pending read whose reply becomes the default; None means replies
        /// are only reported.
        /// </summary>
        private enum StimUploadState
        {
            None,
            RequestDefault,
            Log
        }

        /// <summary>
        /// Rejects null, non-VALUE characteristics and ones lacking conversion in both directions
        /// or FunctionValues, so later code uses FunctionValues.Value and ConvertBack without
        /// further checks.
        /// </summary>
        public XCPOnCANStimCharacteristicMessage(XCPCANDriver master, Characteristic characteristic)
          : base(master, 1)
        {
            mCharacteristic = characteristic;

            // Check for null
            if (mCharacteristic == null)
            {
                throw new ArgumentNullException("Characteristic must not be empty!");
            }

            // Check if Characteristic type is Value
            if (mCharacteristic.CharacteristicType != CHARACTERISTIC_TYPE.VALUE)
            {
                throw new ArgumentException("Only Value type characteristics are supported with this class!");
            }

            // Check if both forward and backward conversions are available
            if (!mCharacteristic.CanConvertBack || !mCharacteristic.CanConvert || mCharacteristic.FunctionValues == null)
            {
                throw new ArgumentException("Characteristic does not support forward and backward conversion!");
            }

            mNumberOfElements = GetNumberOfDataElements(mCharacteristic.FunctionValues.Value.Datatype);
        }

        #region Public properties

        public override int Interval
        {
            get { return mInterval; }
            set { mInterval = Math.Max(MINIMUM_STIM_INTERVAL_MS, value); }
        }

        public override int Count
        {
            // The stimulation list length, not the number of built messages.
            get { return m1DVector.Count; }
        }

        public int Identifier
        {
            get { return mDriverReference.MasterToSlaveID; }
        }

        public double Default
        {
            get { return mDefault; }
        }

        public Byte[] DefaultMessage
        {
            get { return mDefaultMessage; }
        }

        public double Progress
        {
            // With 4 values and the pointer at 2 this is 0.5; an empty list divides by 1 and gives
            // 0.
            get { return (double)mValuePointer / Math.Max((double)Count, 1.0); }
        }

        #endregion

        #region XCP Message Implementation

        public override bool IsAccessible
        {
            // Only characteristics with an ECU address can be read or written; Address falls back
            // to 0 otherwise.
            get { return mCharacteristic.ECUAddress != null; }
        }

        public override int Address
        {
            get { return mCharacteristic.ECUAddress.GetValueOrDefault(0x0); }
        }

        public override int AddressExtension
        {
            get { return mCharacteristic.ECUAddressExtension.GetValueOrDefault(0x0); }
        }

        public override bool IsLittleEndian
        {
            // MSB_LAST is treated the same as LITTLE_ENDIAN.
            get { return ((mCharacteristic.ByteOrder == BYTE_ORDER.MSB_LAST) || (mCharacteristic.ByteOrder == BYTE_ORDER.LITTLE_ENDIAN)); }
        }

        public override int BitOffset
        {
            // Returns the characteristic's bit mask, or 0xFF when none is set.
            get { return mCharacteristic.BitMask.GetValueOrDefault(0xFF); }
        }

        public override int NumberOfDataElements
        {
            get { return mNumberOfElements; }
        }

        public override KeyValuePair<double, double> this[Int32 index]
        {
            get { return new KeyValuePair<double, double>(m2DVector[index].Key, m2DVector[index].Value); }
        }

        public override Core.Messages.DataType DataType
        {
            get
            {
                // Maps from mCharacteristic.Datatype, while InterpretBytes decodes by the
                // FunctionValues datatype; unlisted types report UInt8.
                switch(mCharacteristic.Datatype)
                {
                    case DATATYPE.UBYTE:
                        return Core.Messages.DataType.UInt8;
                    case DATATYPE.SBYTE:
                        return Core.Messages.DataType.Int8;
                    case DATATYPE.UWORD:
                        return Core.Messages.DataType.UInt16;
                    case DATATYPE.SWORD:
                        return Core.Messages.DataType.Int16;
                    case DATATYPE.ULONG:
                        return Core.Messages.DataType.UInt32;
                    case DATATYPE.SLONG:
                        return Core.Messages.DataType.Int32;
                    case DATATYPE.FLOAT32_IEEE:
                        return Core.Messages.DataType.Single;
                    case DATATYPE.FLOAT64_IEEE:
                        return Core.Messages.DataType.Double;
                }
                
                // Safe value
                return Core.Messages.DataType.UInt8;
            }
        }

        public override MatrixDim Dimensions
        {
            get { return mCharacteristic.MatrixDim.GetValueOrDefault(MatrixDim.Scalar); }
        }

        public override string UniqueId
        {
            get
            {
                // Prepend "XCPOnCAN."
                return String.Format("XCPOnCAN.{0}", DisplayName);
            }
        }

        #endregion

        # region Specialized properties

        public bool IsReadOnly
        {
            get { return mCharacteristic.IsReadOnly; }
        }

        public Boolean CanWrite
        {
            // Writable only with an ECU address and a characteristic not marked read-only.
            get { return IsAccessible && !IsReadOnly; }
        }

        public Object SyncRoot
        {
            // Within this class only Reverse locks on this object.
            get { return mSyncRoot; }
        }

        #endregion

        #region STIM

        public double Current
        {
            // Last uploaded ECU value, not the entry at the stimulation pointer.
            get { return mCurrentValue; }
        }

        private void Update()
        {
            // When connected, first asks for the ECU's present value; EnqueueUploadPacket later
            // turns the reply into the new default.
            if (mDriverReference.IsConnected)
            {
                mUploadState = StimUploadState.RequestDefault;
                mDriverReference.ShortUpload(this, DEFAULT_STIM_INTERVAL_MS);
            }

            mCANMessages.Clear();

            byte[] payload;
            // A default that cannot be converted leaves an empty default message.
            if (mCharacteristic.ConvertBack(mDefault, out payload))
            {
                mDefaultMessage = payload;
            }
            else
            {
                mDefaultMessage = new byte[0];
            }

            foreach (double value in m1DVector)
            {
                if (mCharacteristic.ConvertBack(value, out payload))
                {
                    mCANMessages.Add(payload.Clone() as byte[]);
                }
                else
                {
                    // One failed conversion discards all messages, so either every value has a
                    // message or none has; the getters then return the default message.
                    mCANMessages.Clear();
                    break;
                }
            }
        }

        private double Saturate(double value)
        {
            // Clamps to the limits: with limits 0 and 100, 150 gives 100 and -5 gives 0.
            return Math.Max((double)mCharacteristic.LowerLimit, Math.Min(value, (double)mCharacteristic.UpperLimit));
        }

        private List<double> Saturate(List<double> values)
        {
            // Works in place and returns the same list; null passes through as null.
            if (values != null)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    values[i] = Saturate(values[i]);
                }
            }
            return values;
        }

        public void ChangeValues(IEnumerable<double> values)
        {
            if (values != null)
            {
                m1DVector.Clear();
                // ToList builds a new list, so the caller's sequence is not clamped in place.
                m1DVector.AddRange(Saturate(values.ToList()));
                // Keeps the pointer if it still fits the new list, else starts over: pointer 5
                // with 3 new values becomes 0.
                if (mValuePointer >= Count)
                {
                    mValuePointer = 0;
                }

                // Rebuilds the byte arrays and default message from the new values.
                Update();
            }
        }

        #region GetValue

        public double GetCurrentValueOrDefault()
        {
            // Falls back to the default when the list is empty or the pointer is past its end.
            if ((Count > 0) && (mValuePointer < Count))
            {
                return m1DVector[mValuePointer];
            }
            else
            {
                return mDefault;
            }
        }

        public byte[] GetCurrentMessageOrDefault()
        {
            // Messages are empty when conversion failed, which yields the default message.
            if (mValuePointer < mCANMessages.Count)
            {
                return mCANMessages[mValuePointer];
            }
            else
            {
                return mDefaultMessage;
            }
        }

        /// <summary>
        /// Returns the entry at the pointer, then advances with wraparound. In StopAtEnd a wrap
        /// shows as the new index being not larger than the old one. The pointer then stays on the
        /// last entry and stimulation is disabled. With Count 3 this returns entries 0, 1, 2, then
        /// keeps returning 2.
        /// </summary>
        public double GetNextValueOrDefault()
        {
            if (mValuePointer < Count)
            {
                var lastValuePointer = mValuePointer;

                // Count is at least 1 here because the pointer is below it, so the modulo never
                // divides by zero; the last entry wraps to 0.
                mValuePointer = (mValuePointer + 1) % Count;

                switch (mSimulationMode)
                {
                    case Core.Messages.SimulationMode.Restart:
                        break;
                    case Core.Messages.SimulationMode.StopAtEnd:
                        if (mValuePointer <= lastValuePointer)
                        {
                            mValuePointer = lastValuePointer;
                            IsEnabled = false;
                        }
                        break;
                }

                // Returns the entry from before the advance.
                return m1DVector[lastValuePointer];
            }
            else
            {
                return mDefault;
            }
        }

        public byte[] GetNextMessageOrDefault()
        {
            // Update builds one message per value, so while messages exist their number equals
            // Count and the modulo below has a nonzero divisor.
            if (mValuePointer < mCANMessages.Count)
            {
                var lastValuePointer = mValuePointer;

                mValuePointer = (mValuePointer + 1) % Count;

                switch (mSimulationMode)
                {
                    case Core.Messages.SimulationMode.Restart:
                        break;
                    case Core.Messages.SimulationMode.StopAtEnd:
                        // Same end rule as GetNextValueOrDefault: a wrap keeps the pointer on the
                        // last message and disables stimulation.
                        if (mValuePointer <= lastValuePointer)
                        {
                            mValuePointer = lastValuePointer;
                            IsEnabled = false;
                        }
                        break;
                }

                return mCANMessages[lastValuePointer];
            }
            else
            {
                return mDefaultMessage;
            }
        }

        #endregion

        public void Restart()
        {
            // Only resets the pointer; IsEnabled is left unchanged, so a stimulation stopped in
            // StopAtEnd stays disabled.
            mValuePointer = 0;
        }

        public void Reverse()
        {
            // Locked so the list is reversed and its messages rebuilt as one step; the pointer
            // keeps its index, which now names the mirrored entry.
            lock (SyncRoot)
            {
                m1DVector.Reverse();
                Update();
            }
        }

        /// <summary>
        /// Stimulation does not take time samples; both AddValue overloads refuse them with false.
        /// </summary>
        public override bool AddValue(long time, double value)
        {
            return false;
        }

        public override bool AddValue(KeyValuePair<long, double> value)
        {
            return false;
        }

        public void SetDefaultToCurrent()
        {
            // Requests the ECU's present value, whose reply replaces the default in
            // EnqueueUploadPacket; nothing happens while disconnected.
            if (mDriverReference.IsConnected)
            {
                mUploadState = StimUploadState.RequestDefault;
                mDriverReference.ShortUpload(this, DEFAULT_STIM_INTERVAL_MS);
            }
        }
        #endregion

        #region Enqueue and Interpret CAN packets

        /// <summary>
        /// Decodes by the FunctionValues datatype; only multi-byte types use IsLittleEndian and
        /// reverseBytes, and unlisted types are read as a 64-bit IEEE double.
        /// </summary>
        public override bool InterpretBytes(byte[] values, int index, out double result, bool reverseBytes = false)
        {
            /* Interpret the bytes and calculate the result */
            switch (mCharacteristic.FunctionValues.Value.Datatype)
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
                case DATATYPE.FLOAT64_IEEE:
                    return XCPOnCANHelper.InterpretDoubleIEEE(values, index, IsLittleEndian, out result, reverseBytes);
                default:
                    return XCPOnCANHelper.InterpretDoubleIEEE(values, index, IsLittleEndian, out result, reverseBytes);
            }
        }

        public override bool Convert(double value, out double result)
        {
            // Raw-to-physical conversion is left to the characteristic.
            return mCharacteristic.Convert(value, out result);
        }

        public override bool Convert(int value, out string result)
        {
            // Looks up the characteristic's text entry for the integer; result is null when none
            // is found.
            KeyValuePair<int, string> entry;
            if (mCharacteristic.Convert(value, out entry))
            {
                result = entry.Value;
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        public override void EnqueueUploadPacket(XCPDataPacket packet)
        {
            switch (mUploadState)
            {
                case StimUploadState.RequestDefault:
                    // Accepted only when the reply is non-empty and has exactly
                    // NumberOfDataElements bytes, fewer than 8; with 2 elements only a 2-byte
                    // reply is decoded.
                    if (!packet.IsEmpty && (NumberOfDataElements < 8) && (packet.ByteCount == NumberOfDataElements))
                    {
                        if (InterpretBytes(packet.Data, 0, out mCurrentValue))
                        {
                            // The clamped reply becomes the default and Update rebuilds the
                            // default message; mCurrentValue keeps the unclamped value.
                            mDefault = Saturate(mCurrentValue);
                            Update();
                        }
                    }
                    // Set whether or not the reply was used, so later replies go to the None
                    // branch.
                    mUploadState = StimUploadState.None;
                    break;

                case StimUploadState.None:
                    if (!packet.IsEmpty && (NumberOfDataElements < 8) && (packet.ByteCount == NumberOfDataElements))
                    {
                        // Reports the decoded value only when a handler is attached.
                        if (InterpretBytes(packet.Data, 0, out mCurrentValue) && (ValueUpdate != null))
                        {
                            ValueUpdate(this, mCurrentValue);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// DAQ packets are ignored by this stimulation message.
        /// </summary>
        public override void EnqueueDAQPacket(long timestamp, Byte[] payload, bool reverseBytes = false)
        { }

        #endregion
        
        #region Ignored methods

        public override void ChangeLogUnits(TimestampUnit unit, Int32 interval)
        {
            // Not implemented here
        }

        #endregion

        #region Data source implementation

        public override ObdaFen.Core.Interfaces.ControlBindingDirection Direction
        {
            // Read-only characteristics bind one way, others two way.
            get { return (IsReadOnly ? ObdaFen.Core.Interfaces.ControlBindingDirection.OneWay : ObdaFen.Core.Interfaces.ControlBindingDirection.TwoWay); }
        }

        public override string FullName
        {
            // Example: path A|B and name C give XCPOnCAN.A.B.C.
            get { return String.Format("XCPOnCAN.{0}.{1}", mCharacteristic.Path.Replace('|', '.'), mCharacteristic.Name); }
        }

        public override bool GetSampleTime(out double hz)
        {
            hz = 0.0;

            // Example: 1000 ms gives 1 Hz and 1 ms gives 1000 Hz; a non-positive interval returns
            // false.
            if (mInterval > 0)
            {
                hz = 1000.0 / (double)mInterval;
            }

            return hz > 0;
        }

        /// <summary>
        /// Only the double and value-list reads are served; the other GetValue overloads return
        /// false with empty outputs.
        /// </summary>
        public override bool GetValue(Core.Interfaces.ValueDescription type, out Object value)
        {
            value = null;
            return false;
        }

        public override bool GetValue(out List<KeyValuePair<double, double>> value)
        {
            value = null;
            return false;
        }

        public override bool GetValue(out List<double> value)
        {
            // Hands out the stimulation list itself, not a copy.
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
            // The last uploaded ECU value, not the current stimulation entry.
            value = mCurrentValue;
            return true;
        }

        public override string Name
        {
            // A blank or whitespace DisplayIdentifier falls back to the characteristic name.
            get { return String.IsNullOrWhiteSpace(mCharacteristic.DisplayIdentifier) ? mCharacteristic.Name : mCharacteristic.DisplayIdentifier; }
        }

        public override void SetValue(Core.Interfaces.ValueDescription type, Object value)
        {
            if ((value != null) && ((type & Core.Interfaces.ValueDescription.Scalar) != 0))
            {
                SetValue(System.Convert.ToDouble(value));
            }
        }

        public override void SetValue(Object value)
        {
            if (value != null)
            {
                SetValue(System.Convert.ToDouble(value));
            }
        }

        public void SetValue(double value)
        {
            byte[] result;
            // A value that ConvertBack rejects sends nothing and raises no error.
            if (mCharacteristic.ConvertBack(value, out result))
            {
                mDriverReference.SetMemoryTransferAddressAndDownload(this, result);
            }
        }

        public override bool Supports(ObdaFen.Core.Interfaces.ValueDescription type)
        {
            // True for any flag set that includes Scalar.
            return ((type & ObdaFen.Core.Interfaces.ValueDescription.Scalar) != 0);
        }

        public override ObdaFen.Core.Interfaces.ValueDescription ValueDescription
        {
            get { return ObdaFen.Core.Interfaces.ValueDescription.Scalar; }
            // The setter ignores its input; the description is always Scalar.
            set { }
        }

        #endregion
    }
}
