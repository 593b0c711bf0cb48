using System;

namespace ObdaFen.Protocols.Xcp
{
    using System.Runtime.Serialization;
    /// <summary>
    /// Defines a memory layout for flash-programming
    /// </summary>
    [Serializable]
    public struct MemoryLayout : ISerializable
    {
        private PROGRAM_TYPE mProgramType;
        private Int32 mAddress;
        private Int32 mSize;
        private Int32[] mOffset;

        public PROGRAM_TYPE ProgramType { get { return mProgramType; } }
        public Int32 Address { get { return mAddress; } }
        public Int32 Size { get { return mSize; } }
        public Int32[] Offset { get { return mOffset; } }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="programtype">PROGRAM, PROGRAM_VERIFY, LOGICAL_BLOCK</param>
        /// <param name="address">The segment-address</param>
        /// <param name="size">The size of the segment</param>
        /// <param name="offset">An optional offset. In general, the offset has 7-entries if data is handled as double but not used for programming</param>
        public MemoryLayout(PROGRAM_TYPE programtype, Int32 address, Int32 size, Int32[] offset)
        {
            mProgramType = programtype;
            mAddress = address;
            mSize = size;
            // The array is stored by reference, not copied, and may be null.
            mOffset = offset;
        }


        public MemoryLayout(SerializationInfo info, StreamingContext context)
        {
            mProgramType = (PROGRAM_TYPE)info.GetValue("ProgramType", typeof(PROGRAM_TYPE));
            mAddress = info.GetInt32("Address");
            mSize = info.GetInt32("Size");
            // Offset may deserialize as null when it was serialized as null.
            mOffset = (Int32[])info.GetValue("Offset", typeof(Int32[]));
        }



        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ProgramType", ProgramType);
            info.AddValue("Address", Address);
            info.AddValue("Size", Size);
            info.AddValue("Offset", Offset);

        }
    }
}
