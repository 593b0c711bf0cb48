using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// A struct, so each copy is independent; all fields are set only in the constructors and
    /// exposed read-only.
    /// </summary>
    [Serializable()]
    public struct XCPLogMessageData : ISerializable
    {
        #region ISerializable Members

        /// <summary>
        /// The Name by which this message may be found on the ECU.
        /// </summary>
        private string mName;

        /// <summary>
        /// The Offset of this Message from the beginning of the DAQ List this Message belongs to.
        /// It identifies the Offset of this Message within the ODT this Message belongs to.
        /// </summary>
        private int mAddressOffset;

        /// <summary>
        /// The full name of this Message. It is a read-only property stored by serialization.
        /// </summary>
        public string FullName
        {
            get { return mFullName; }
        }

        /// <summary>
        /// The Name by which this message may be found on the ECU.
        /// </summary>
        public string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// The Offset of this Message from the beginning of the DAQ List this Message belongs to.
        /// It identifies the Offset of this Message within the ODT this Message belongs to.
        /// </summary>
        public int AddressOffset
        {
            get { return mAddressOffset;}
        }

        /// <summary>
        /// This is an integer value that corresponds to the DAQ List number in which this Message is
        /// found. This integer is used in place of a DaqList reference.
        /// </summary>
        private int mDAQListNumber;
        private string mFullName;

        /// <summary>
        /// This is an integer value that corresponds to the DAQ List number in which this Message is
        /// found. This integer is used in place of a DaqList reference.
        /// </summary>
        public int DAQListNumber
        {
            get { return this.mDAQListNumber; }
        }

        /// <summary>
        /// A value representing whether or not this Message is enabled for data
        /// acquisition.
        /// </summary>
        private bool mIsEnabled;

        public bool IsEnabled
        {
            get { return mIsEnabled; }
        }

        /// <summary>
        /// Stores a value representing whether or not this Message is only intended
        /// to be used for plotting within a XAML display.
        /// </summary>
        private bool mViewOnly;

        public bool ViewOnly
        {
            get { return mViewOnly; }
        }

        /// <summary>
        /// If a custom FIFO Size is being used (as opposed to using the FIFO Size
        /// determined by the DAQ List) then this value may be used to fetch that
        /// Size.
        /// </summary>
        private int? mFifoSize;

        public int? FifoSize
        {
            get { return mFifoSize; }
        }

        /// <summary>
        /// Initialization constructor that copies the data of the given log message.
        /// </summary>
        public XCPLogMessageData(XCPOnCANLogMessage message)
        {
            mFullName = message.FullName;
            mName = message.Name;
            mAddressOffset = message.AddressOffset;
            // Only the list number is kept instead of the DAQList object, so the entry can be
            // serialized without the list. The message must already belong to a list.
            mDAQListNumber = message.DAQList.ListNumber;
            mIsEnabled = message.IsEnabled;
            mViewOnly = message.ViewOnly;
            mFifoSize = message.FifoSize;
        }

        /// <summary>
        /// Initialization constructor used when Deserializing data from a saved file.
        /// Files without FifoSize data are still accepted.
        /// </summary>
        public XCPLogMessageData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the names written in GetObjectData. Every entry before
            // FifoSize is required, and a missing one throws.
            mName = info.GetString("Name");
            mFullName = info.GetString("FullName");
            mAddressOffset = info.GetInt32("AddressOffset");
            mDAQListNumber = info.GetInt32("DAQListNumber");
            mIsEnabled = info.GetBoolean("IsEnabled");
            mViewOnly = info.GetBoolean("ViewOnly");
            // since this deserialization method is backwards compatible we want to make things simple
            // so we will just assume that these values are of the defined type.
            try
            {
                // Files saved before FifoSize was written have no such entry, so GetValue throws;
                // the catch below turns that into null rather than failing the whole load.
                mFifoSize = (int?)info.GetValue("FifoSize", typeof(int?));
            }
            // Incase the retrieval of the Fifo Size performed above fails (a possibility since this method
            // is backwards compatible) we create this Null FifoSize, which tells the user to not use
            // a custom FifoSize by default.
            catch
            {
                // Null means no custom FIFO size, so the DAQ List's own size is used. Any other
                // read failure, such as a stored value of another type, also lands here silently.
                mFifoSize = null;
            }
        }

        public override bool Equals(object obj)
        {
            // Two entries are equal when Name and AddressOffset match; FullName, list number,
            // flags and FifoSize are ignored. A saved entry can also be compared directly with a
            // live XCPOnCANLogMessage.
            if (obj is XCPLogMessageData)
            {
                return ((XCPLogMessageData)obj).Name.Equals(this.Name) &&
                       ((XCPLogMessageData)obj).AddressOffset.Equals(this.AddressOffset);
            }
            else if (obj is XCPOnCANLogMessage)
            {
                return ((XCPOnCANLogMessage)obj).Name.Equals(this.Name) &&
                       ((XCPOnCANLogMessage)obj).AddressOffset.Equals(this.AddressOffset);
            }

            // Any other type falls back to ValueType.Equals, which compares all fields.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Both Equals and this hash rest on the runtime's ValueType defaults and not on Name
            // and AddressOffset alone, so entries that Equals counts as equal may still hash
            // differently in a dictionary or set.
            return base.GetHashCode();
        }


        /// <summary>
        /// Write the data to the serialized file.
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        public void GetObjectData(SerializationInfo info , StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("FullName",FullName);
            info.AddValue("AddressOffset",AddressOffset);
            info.AddValue("DAQListNumber", this.DAQListNumber);
            info.AddValue("IsEnabled", IsEnabled);
            info.AddValue("ViewOnly", ViewOnly);
            // A null FifoSize is stored as a null value under the key, so files written by this
            // version always carry it.
            info.AddValue("FifoSize", FifoSize);
        }

        #endregion
    }
}
