using ObdaFen.Core.CAN;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace ObdaFen.Core.Messages
{
    /// <summary>
    /// This class represents the MotoSim specific implementation of a simulation message for the CAN protocol.
    /// </summary>
    [Serializable]
    public class MotoSimSimulationCANMessage : MotoSimSimulationMessage, ISerializable
    {
        public override MotoSimMessagePort Port { get { return MotoSimMessagePort.CAN; } }

        public byte[] DefaultMessage
        {
            get { return mDefaultMessage; }
        }

        private List<byte[]> mCANMessages = new List<byte[]>();

        private byte[] mDefaultMessage = new byte[4];

        public MotoSimSimulationCANMessage(int identifier, string name, int interval = 1000, IEnumerable<double> values = null)
            : base(identifier, name, interval, values)
        {
            UpdateCANMessages();
        }

        public MotoSimSimulationCANMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            //Do not serialize these messages, they are always just constructed newly.
            UpdateCANMessages();
        }

        /// <summary>
        /// Narrows to a 32-bit float, so precision beyond float range is lost. The bytes are
        /// reversed only when the host byte order differs from the requested one. For example, 1.0
        /// gives 00 00 80 3F in little-endian order.
        /// </summary>
        private byte[] ConvertValueToIEEE32(double value, bool littleEndian = true)
        {
            float val = (float)value;
            if ((littleEndian && BitConverter.IsLittleEndian) ||
                (!littleEndian && !BitConverter.IsLittleEndian))
            {
                //Just return bytes as they are
                return BitConverter.GetBytes(val);
            }
            else
            {
                //Return in big endian
                return BitConverter.GetBytes(val).Reverse().ToArray();
            }
        }

        /// <summary>
        /// Rebuilds every payload from mValues, so index i of mCANMessages always matches
        /// mValues[i]. This must run after any change to the values, or the value and message
        /// getters will disagree.
        /// </summary>
        private void UpdateCANMessages()
        {
            mCANMessages.Clear();
            mDefaultMessage = ConvertValueToIEEE32(Default);
            foreach (double value in mValues)
            {
                mCANMessages.Add(ConvertValueToIEEE32(value));
            }
        }

        public override double GetCurrentValueOrDefault()
        {
			// The pointer is checked against Count so that an empty list, or a pointer left past
			// the end, falls back to the default.
			if (Count > 0 && mValuePointer < Count)
			{
				return mValues[mValuePointer];
			}
			return mDefault;
        }

        public byte[] GetCurrentMessageOrDefault()
        {
			if (Count > 0 && mValuePointer < Count)
			{
				return mCANMessages[mValuePointer];
			}
			return mDefaultMessage;
        }

        public override double GetNextValueOrDefault()
        {
            if (Count > 0 && mValuePointer < Count)
            {
                int index = mValuePointer;

                //Wrap the index pointer around when we hit the end of the Array
                mValuePointer = (mValuePointer + 1) % Count;

                // In StopAtEnd mode a wrap shows up as the new pointer being not higher than the old
                // one. For example, with Count 3 and index 2 the pointer becomes 0, which is less
                // than 2. The pointer is then held at 2 and the message is disabled, but the last
                // value is still returned.
                switch (mSimulationMode)
                {
                    case SimulationMode.StopAtEnd:
                        if (mValuePointer <= index)
                        {
                            mValuePointer = index;
                            IsEnabled = false;
                        }
                        break;
                    default:
                        break;
                }

                return mValues[index];
            }
            return mDefault;
        }

        public byte[] GetNextMessageOrDefault()
        {
            if (Count > 0 && mValuePointer < Count)
            {
                int index = mValuePointer;

                //Wrap the index pointer around when we hit the end of the Array
                mValuePointer = (mValuePointer + 1) % Count;

                // This must behave the same as GetNextValueOrDefault, so that value and payload
                // sequences advance and stop together.
                switch (mSimulationMode)
                {
                    case SimulationMode.StopAtEnd:
                        if (mValuePointer <= index)
                        {
                            mValuePointer = index;
                            IsEnabled = false;
                        }
                        break;
                    default:
                        break;
                }

                return mCANMessages[index];
            }
            return mDefaultMessage;
        }

		public override void Restart()
		{
			mValuePointer = 0;
		}

		public override void Reverse()
		{
			// Values and payloads are changed under one lock so that a reader never sees them out
			// of step.
			lock (SyncRoot)
			{
				mValues.Reverse();
				UpdateCANMessages();
			}
		}

        public override void Clear()
        {
            mValues.Clear();
            mCANMessages.Clear();
            mValuePointer = 0;
        }

        public override void ChangeValues(IEnumerable<double> values)
        {
            if (values != null)
            {
                // Clear also resets the pointer to 0, so the new sequence starts at its first
                // value.
                Clear();
                mValues = new List<double>(values);
                UpdateCANMessages();
            }
        }

        /// <summary>
        /// Only the default payload is rebuilt here; the value payloads stay as they are.
        /// </summary>
        public override void ChangeDefault()
        {
			mDefaultMessage = ConvertValueToIEEE32(Default);
        }
    }
}
