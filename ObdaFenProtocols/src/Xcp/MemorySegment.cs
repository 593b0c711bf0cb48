using System;
using System.Text;

namespace ObdaFen.Protocols.Xcp
{
    using System.Runtime.Serialization;
    /// <summary>
    /// Information about a memory-segment.
    /// </summary>
    /// <remarks>
    /// Can be accessed if the datamodel is available (XCD)
    /// </remarks>
    [Serializable]
    public class MemorySegment : ISerializable
    {
        #region Members

        private String mName;
        private String mLongIdentifier;
        private PROGRAM_TYPE mProgramType;
        private MEMORY_TYPE mMemoryType;
        private ATTRIBUTE mAttribute;
        private Int64 mAddress;
        private Int64 mSize;
        private Int32[] mOffset;

        private Segment mSegment;

        #endregion

        #region Public Members

        public String Name { get { return mName; } }
        public String LongIdentifier { get { return mLongIdentifier; } }
        public PROGRAM_TYPE ProgramType { get { return mProgramType; } }
        public MEMORY_TYPE MemoryType { get { return mMemoryType; } }
        public ATTRIBUTE Attribute { get { return mAttribute; } }
        public Int64 Address { get { return mAddress; } }
        public Int64 Size { get { return mSize; } }
        public Int32[] Offset { get { return mOffset; } }

        /// <summary>
        /// True only when a Segment is attached, either through the constructor or through the
        /// setter.
        /// </summary>
        public Boolean HasSegment { get { return (null != mSegment); } }
        public Segment Segment { get { return mSegment; } set { mSegment = value; } }
        #endregion

        /// <summary>
        /// Memory-Segment is defined by linker-configurator
        /// </summary>
        /// <param name="name">The name of the segment</param>
        /// <param name="longidentifier">Describes the function of the segment</param>
        /// <param name="programtype">The program-functions which are available. We only need FLASH especially for writing, verifying and erasing the flash-segment</param>
        /// <param name="memorytype">For which kind of destination the segment is used: RAM, ROM, Register. Segment is only used for flashing!</param>
        /// <param name="attribute">EXTERN: segment starts at (value,0);  INTERN: no address extension, only low word of the address is used</param>
        /// <param name="address">The start-address where the segment is located</param>
        /// <param name="size">The length of the segment</param>
        /// <param name="offset">An optional offset. In general, the offset has 7-entries if data is handled as double but not used for programming</param>
        public MemorySegment(String name, String longidentifier, PROGRAM_TYPE programtype, MEMORY_TYPE memorytype, ATTRIBUTE attribute, Int64 address, Int64 size, Int32[] offset, Segment segment = null)
        {
            mName = name;
            mLongIdentifier = longidentifier;
            mProgramType = programtype;
            mMemoryType = memorytype;
            mAttribute = attribute;
            mAddress = address;
            mSize = size;
            mOffset = offset;

            // Optional. It defaults to null, and HasSegment reflects that.
            mSegment = segment;
        }


        #region ISerializable

        public MemorySegment(SerializationInfo info, StreamingContext context)
        {
            mName = info.GetString("Name");
            mLongIdentifier = info.GetString("LongIdentifier");
            mProgramType = (PROGRAM_TYPE)info.GetValue("ProgramType", typeof(PROGRAM_TYPE));
            mMemoryType = (MEMORY_TYPE)info.GetValue("MemoryType", typeof(MEMORY_TYPE));
            mAttribute = (ATTRIBUTE)info.GetValue("Attribute", typeof(ATTRIBUTE));
            mAddress = info.GetInt64("Address");
            mSize = info.GetInt64("Size");
            mOffset = (Int32[])info.GetValue("Offset", typeof(Int32[]));
            // A null Segment round-trips as null.
            mSegment = (Segment)info.GetValue("Segment", typeof(Segment));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("LongIdentifier", LongIdentifier);
            info.AddValue("ProgramType", ProgramType);
            info.AddValue("MemoryType", MemoryType);
            info.AddValue("Attribute", Attribute);
            info.AddValue("Address", Address);
            info.AddValue("Size", Size);
            info.AddValue("Offset", Offset);
            info.AddValue("Segment", Segment);
        }

        #endregion
    }
}
