using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Immutable description of one memory sector, identified by an address and a length in a uint
    /// range. For example, address 0x1000 with length 0x800 spans up to but not including 0x1800.
    /// </summary>
    [Serializable]
    public struct Sector : ISerializable
    {
        #region Constructors

        private string mName;
        private byte mSectorNumber;
        private uint mAddress;
        private uint mLength;
        private byte mClearSequenceNumber;
        private byte mProgramSequenceNumber;
        private byte mProgramMethod;

        /// <summary>
        /// The name of the sector.
        /// </summary>
        public string Name { get { return mName; } }

        /// <summary>
        /// The sector number.
        /// </summary>
        public byte Number { get { return mSectorNumber; } }

        /// <summary>
        /// The address of the sector.
        /// </summary>
        public uint Address { get { return mAddress; } }

        /// <summary>
        /// The length of the sector.
        /// </summary>
        public uint Length { get { return mLength; } }

        /// <summary>
        /// The sequence number for clearing the sector.
        /// </summary>
        public byte ClearSequenceNumber { get { return mClearSequenceNumber; } }

        /// <summary>
        /// The sequence number for programming the sector.
        /// </summary>
        public byte ProgramSequenceNumber { get { return mProgramSequenceNumber; } }

        /// <summary>
        /// The method number for programming the sector.
        /// </summary>
        public byte ProgramMethod { get { return mProgramMethod; } }

        /// <summary>
        /// The primary constructor for Sector.
        /// </summary>
        /// <param name="name">The name of the sector.</param>
        /// <param name="number">The sector number.</param>
        /// <param name="address">The address of the sector.</param>
        /// <param name="length">The length of the sector.</param>
        /// <param name="clearseqnumber">The clear sequence number.</param>
        /// <param name="progseqnumber">The program sequence number.</param>
        /// <param name="progmethod">The programming method number.</param>
        public Sector(string name, byte number, uint address, uint length, byte clearseqnumber, byte progseqnumber, byte progmethod)
        {
            mName = name;
            mSectorNumber = number;
            mAddress = address;
            mLength = length;
            mClearSequenceNumber = clearseqnumber;
            mProgramSequenceNumber = progseqnumber;
            mProgramMethod = progmethod;
        }

        #endregion

        #region Constructors: ISerializable

        /// <summary>
        /// The primary constructor for Sector from a SerializationInfo object.
        /// </summary>
        /// <param name="info">The info object that contains all the desired parameters.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public Sector(SerializationInfo info, StreamingContext context)
        {
            // Keys use the property names, so the field mSectorNumber is stored under "Number".
            // Keep this in step with GetObjectData.
            mName = info.GetString("Name");
            mSectorNumber = info.GetByte("Number");
            mAddress = info.GetUInt32("Address");
            mLength = info.GetUInt32("Length");
            mClearSequenceNumber = info.GetByte("ClearSequenceNumber");
            mProgramSequenceNumber = info.GetByte("ProgramSequenceNumber");
            mProgramMethod = info.GetByte("ProgramMethod");
        }

        /// <summary>
        /// Saves the object from a ISerializable object.
        /// </summary>
        /// <param name="info">The info object that will save out all of the object's data.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("Number", Number);
            info.AddValue("Address", Address);
            info.AddValue("Length", Length);
            info.AddValue("ClearSequenceNumber", ClearSequenceNumber);
            info.AddValue("ProgramSequenceNumber", ProgramSequenceNumber);
            info.AddValue("ProgramMethod", ProgramMethod);
        }

        #endregion
    }
}
