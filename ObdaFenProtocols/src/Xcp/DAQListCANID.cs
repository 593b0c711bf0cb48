using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Links a DAQ list number to its CAN ID. IsFixed and IsVariable are always opposites.
    /// </summary>
    [Serializable]
    public struct DAQListCANID : ISerializable
    {
        #region Constructors

        private ushort mDAQListNumber;
        private bool mIsFixed;
        /// <summary>
        /// This is only meaningful when IsFixed is true. For a variable entry it is still stored
        /// and serialized, typically as whatever the caller passed.
        /// </summary>
        private uint mFixedCANID;

        /// <summary>
        /// The daq number this is associated with.
        /// </summary>
        public ushort DAQListNumberReference { get { return mDAQListNumber; } }

        /// <summary>
        /// Whether or not this daq list has a fixed CAN ID.
        /// </summary>
        public bool IsFixed { get { return mIsFixed; } }

        /// <summary>
        /// The CAN ID to use. 
        /// </summary>
        public uint FixedCANID { get { return mFixedCANID; } }

        /// <summary>
        /// Whether or not this daq listhas a variable CAN ID.
        /// </summary>
        public bool IsVariable { get { return !mIsFixed; } }

        /// <summary>
        /// The primary constructor for DAQListCANID.
        /// </summary>
        /// <param name="daqnumber">The daq number that this references.</param>
        /// <param name="isfixed">Whether or not this CAN ID is a fixed CAN ID.</param>
        /// <param name="fixedcanid">The CAN ID to use.</param>
        public DAQListCANID(ushort daqnumber, bool isfixed, uint fixedcanid)
        {
            mDAQListNumber = daqnumber;
            mIsFixed = isfixed;
            mFixedCANID = fixedcanid;
        }

        #endregion

        #region ISerializable Constructors

        /// <summary>
        /// The primary constructor for DAQListCANID from a SerializationInfo object.
        /// </summary>
        /// <param name="info">The info object that contains all the desired parameters.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public DAQListCANID(SerializationInfo info, StreamingContext context)
        {
            // The key is "DAQListNumberReference", the property name, not the field name. Keep it
            // matched with GetObjectData.
            mDAQListNumber = info.GetUInt16("DAQListNumberReference");
            mIsFixed = info.GetBoolean("IsFixed");
            mFixedCANID = info.GetUInt32("FixedCANID");
        }

        /// <summary>
        /// Saves the object from a ISerializable object.
        /// </summary>
        /// <param name="info">The info object that will save out all of the object's data.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DAQListNumberReference", DAQListNumberReference);
            info.AddValue("IsFixed", IsFixed);
            info.AddValue("FixedCANID", FixedCANID);
        }

        #endregion
    }
}
