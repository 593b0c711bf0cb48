/*
 * Holds one memory segment as described by its name, program and memory type, attribute, address,
 * size and offset array, plus an optional attached Segment. All values are fixed by the
 * constructor except Segment, which can be set later. It is serializable through ISerializable:
 * GetObjectData writes each field under a key and the serialization constructor reads the same
 * keys back.
 */
namespace ObdaFen.Core.XCP
{
	/// <summary>
	/// Memory segment as read from the a2l file
	/// </summary>
	[System.Serializable]
	public class MemorySegment : System.Runtime.Serialization.ISerializable
	{
		private string mName;
		private string mLongIdentifier;

		private PROGRAM_TYPE mProgramType;
		private MEMORY_TYPE mMemoryType;
		private ATTRIBUTE mAttribute;
		private long mAddress;
		private long mSize;
		/// <summary>
		/// The array reference passed in is stored and handed out as is, so changing its elements
		/// from outside changes this segment's offsets.
		/// </summary>
		private int[] mOffset;
		private Segment mSegment;

		#region Public properties

		/// <summary>
		/// Shortname
		/// </summary>
		public string Name { get { return mName; } }
		/// <summary>
		/// Longidentifier
		/// </summary>
		public string LongIdentifier { get { return mLongIdentifier; } }
		public PROGRAM_TYPE ProgramType { get { return mProgramType; } }
		public MEMORY_TYPE MemoryType { get { return mMemoryType; } }
		public ATTRIBUTE Attribute { get { return mAttribute; } }
		public long Address { get { return mAddress; } }
		public long Size { get { return mSize; } }
		public int[] Offset { get { return mOffset; } }
		/// <summary>
		/// False until a Segment is passed to the constructor or set later, since the constructor's
		/// segment parameter defaults to null.
		/// </summary>
		public bool HasSegment { get { return mSegment != null; } }
		/// <summary>
		/// Segment from the c library
		/// </summary>
		public Segment Segment { get { return mSegment; } set { mSegment = value; } }

		#endregion
		#region Serialization

		public MemorySegment(string name, string longidentifier, PROGRAM_TYPE programtype, MEMORY_TYPE memorytype, ATTRIBUTE attribute, long address, long size, int[] offset, Segment segment = null)
		{
			mName = name;
			mLongIdentifier = longidentifier;

			mProgramType = programtype;
			mMemoryType = memorytype;
			mAttribute = attribute;
			mAddress = address;
			mSize = size;
			mOffset = offset;
			mSegment = segment;
		}
		/// <summary>
		/// Each key read here must match the key written in GetObjectData, or deserialization fails
		/// for that entry.
		/// </summary>
		public MemorySegment(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			mName = info.GetString("Name");
			mLongIdentifier = info.GetString("LongIdentifier");

			mProgramType = (PROGRAM_TYPE)info.GetValue("ProgramType", typeof(PROGRAM_TYPE));
			mMemoryType = (MEMORY_TYPE)info.GetValue("MemoryType", typeof(MEMORY_TYPE));
			mAttribute = (ATTRIBUTE)info.GetValue("Attribute", typeof(ATTRIBUTE));
			mAddress = info.GetInt64("Address");
			mSize = info.GetInt64("Size");
			mOffset = (int[])info.GetValue("Offset", typeof(int[]));
			// A null Segment is written and read back as null, so HasSegment gives the same answer
			// after a round trip.
			mSegment = (Segment)info.GetValue("Segment", typeof(Segment));
		}
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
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
