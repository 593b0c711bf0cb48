/*
 * Describes one named record layout as a flat set of optional elements plus five alignment sizes,
 * kept in a serializable value type. The name constructor puts every optional element in the
 * absent state and sets the alignment defaults, after which callers fill in individual elements
 * through the setters. Each optional element is a nullable struct, so absence is represented by
 * null rather than by a separate flag. GetObjectData writes every field under its property name
 * and the SerializationInfo constructor reads the same names back. Adding, removing or renaming an
 * element therefore means editing the field, the name constructor and both serialization methods
 * together.
 */
using System;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Being a struct, a RecordLayout made with default or as a fresh array element skips the name
    /// constructor, so its alignments are 0 rather than the documented defaults and its Name is
    /// null.
    /// </summary>
    [Serializable()]
    public struct RecordLayout : ISerializable
    {
        /// <summary>
        /// Name has no setter and is fixed by the constructors; a different name needs a new value.
        /// </summary>
        public string Name
        {
            get { return this.mName; }
        }

        private string mName;

        /// <summary>
        /// The getters return copies of the nullable structs. To change one member of an element,
        /// read it, modify the copy and assign it back through the setter, otherwise the change is
        /// lost.
        /// </summary>
        public FunctionValues? FunctionValues
        {
            get { return this.mFunctionValues; }
            set { this.mFunctionValues = value; }
        }
        private FunctionValues? mFunctionValues;

        public Identification? Identification
        {
            get { return this.mIdentification; }
            set { this.mIdentification = value; }
        }
        private Identification? mIdentification;

        /// <summary>
        /// Each axis group has one property per axis, settable on its own; nothing here checks that
        /// the axes of one group are set together or agree with each other.
        /// </summary>
        public AxisPointsX? AxisPointsX
        {
            get { return this.mAxisPointsX; }
            set { this.mAxisPointsX = value; }
        }
        private AxisPointsX? mAxisPointsX;

        public AxisPointsY? AxisPointsY
        {
            get { return this.mAxisPointsY; }
            set { this.mAxisPointsY = value; }
        }
        private AxisPointsY? mAxisPointsY;

        public AxisPointsZ? AxisPointsZ
        {
            get { return this.mAxisPointsZ; }
            set { this.mAxisPointsZ = value; }
        }
        private AxisPointsZ? mAxisPointsZ;

        public AxisRescalePointsX? AxisRescalePointsX
        {
            get { return this.mAxisRescalePointsX; }
            set { this.mAxisRescalePointsX = value; }
        }
        private AxisRescalePointsX? mAxisRescalePointsX;

        public AxisRescalePointsY? AxisRescalePointsY
        {
            get { return this.mAxisRescalePointsY; }
            set { this.mAxisRescalePointsY = value; }
        }
        private AxisRescalePointsY? mAxisRescalePointsY;

        public AxisRescalePointsZ? AxisRescalePointsZ
        {
            get { return this.mAxisRescalePointsZ; }
            set { this.mAxisRescalePointsZ = value; }
        }
        private AxisRescalePointsZ? mAxisRescalePointsZ;

        public NumberAxisPointsX? NumberAxisPointsX
        {
            get { return this.mNumberAxisPointsX; }
            set { this.mNumberAxisPointsX = value; }
        }
        private NumberAxisPointsX? mNumberAxisPointsX;

        public NumberAxisPointsY? NumberAxisPointsY
        {
            get { return this.mNumberAxisPointsY; }
            set { this.mNumberAxisPointsY = value; }
        }
        private NumberAxisPointsY? mNumberAxisPointsY;

        public NumberAxisPointsZ? NumberAxisPointsZ
        {
            get { return this.mNumberAxisPointsZ; }
            set { this.mNumberAxisPointsZ = value; }
        }
        private NumberAxisPointsZ? mNumberAxisPointsZ;

        public NumberRescaleX? NumberRescaleX
        {
            get { return this.mNumberRescaleX; }
            set { this.mNumberRescaleX = value; }
        }
        private NumberRescaleX? mNumberRescaleX;

        public NumberRescaleY? NumberRescaleY
        {
            get { return this.mNumberRescaleY; }
            set { this.mNumberRescaleY = value; }
        }
        private NumberRescaleY? mNumberRescaleY;

        public NumberRescaleZ? NumberRescaleZ
        {
            get { return this.mNumberRescaleZ; }
            set { this.mNumberRescaleZ = value; }
        }
        private NumberRescaleZ? mNumberRescaleZ;

        public FixNumberAxisPointsX? FixNumberAxisPointsX
        {
            get { return this.mFixNumberAxisPointsX; }
            set { this.mFixNumberAxisPointsX = value; }
        }
        private FixNumberAxisPointsX? mFixNumberAxisPointsX;

        public FixNumberAxisPointsY? FixNumberAxisPointsY
        {
            get { return this.mFixNumberAxisPointsY; }
            set { this.mFixNumberAxisPointsY = value; }
        }
        private FixNumberAxisPointsY? mFixNumberAxisPointsY;

        public FixNumberAxisPointsZ? FixNumberAxisPointsZ
        {
            get { return this.mFixNumberAxisPointsZ; }
            set { this.mFixNumberAxisPointsZ = value; }
        }
        private FixNumberAxisPointsZ? mFixNumberAxisPointsZ;

        public SourceAddressX? SourceAddressX
        {
            get { return this.mSourceAddressX; }
            set { this.mSourceAddressX = value; }
        }
        private SourceAddressX? mSourceAddressX;

        public SourceAddressY? SourceAddressY
        {
            get { return this.mSourceAddressY; }
            set { this.mSourceAddressY = value; }
        }
        private SourceAddressY? mSourceAddressY;

        public SourceAddressZ? SourceAddressZ
        {
            get { return this.mSourceAddressZ; }
            set { this.mSourceAddressZ = value; }
        }
        private SourceAddressZ? mSourceAddressZ;

        /// <summary>
        /// The RIPAddress group has a W variant besides X, Y and Z and is the only group with four
        /// axes; W is serialized under its own key like the rest.
        /// </summary>
        public RIPAddressX? RIPAddressX
        {
            get { return this.mRIPAddressX; }
            set { this.mRIPAddressX = value; }
        }
        private RIPAddressX? mRIPAddressX;

        public RIPAddressY? RIPAddressY
        {
            get { return this.mRIPAddressY; }
            set { this.mRIPAddressY = value; }
        }
        private RIPAddressY? mRIPAddressY;

        public RIPAddressZ? RIPAddressZ
        {
            get { return this.mRIPAddressZ; }
            set { this.mRIPAddressZ = value; }
        }
        private RIPAddressZ? mRIPAddressZ;

        public RIPAddressW? RIPAddressW
        {
            get { return this.mRIPAddressW; }
            set { this.mRIPAddressW = value; }
        }
        private RIPAddressW? mRIPAddressW;

        /// <summary>
        /// The shift, offset and distance groups have only X, Y and Z variants, and setting one
        /// axis leaves its siblings untouched.
        /// </summary>
        public ShiftOperationX? ShiftOperationX
        {
            get { return this.mShiftOperationX; }
            set { this.mShiftOperationX = value; }
        }
        private ShiftOperationX? mShiftOperationX;

        public ShiftOperationY? ShiftOperationY
        {
            get { return this.mShiftOperationY; }
            set { this.mShiftOperationY = value; }
        }
        private ShiftOperationY? mShiftOperationY;

        public ShiftOperationZ? ShiftOperationZ
        {
            get { return this.mShiftOperationZ; }
            set { this.mShiftOperationZ = value; }
        }
        private ShiftOperationZ? mShiftOperationZ;

        public OffsetOperationX? OffsetOperationX
        {
            get { return this.mOffsetOperationX; }
            set { this.mOffsetOperationX = value; }
        }
        private OffsetOperationX? mOffsetOperationX;

        public OffsetOperationY? OffsetOperationY
        {
            get { return this.mOffsetOperationY; }
            set { this.mOffsetOperationY= value; }
        }
        private OffsetOperationY? mOffsetOperationY;

        public OffsetOperationZ? OffsetOperationZ
        {
            get { return this.mOffsetOperationZ; }
            set { this.mOffsetOperationZ = value; }
        }
        private OffsetOperationZ? mOffsetOperationZ;

        public DistanceOperationX? DistanceOperationX
        {
            get { return this.mDistanceOperationX; }
            set { this.mDistanceOperationX = value; }
        }
        private DistanceOperationX? mDistanceOperationX;

        public DistanceOperationY? DistanceOperationY
        {
            get { return this.mDistanceOperationY; }
            set { this.mDistanceOperationY= value; }
        }
        private DistanceOperationY? mDistanceOperationY;

        public DistanceOperationZ? DistanceOperationZ
        {
            get { return this.mDistanceOperationZ; }
            set { this.mDistanceOperationZ = value; }
        }
        private DistanceOperationZ? mDistanceOperationZ;


        /// <summary>
        /// Unlike the optional elements, the alignments are plain ints that are always present. No
        /// range check is made, so zero or negative values are stored and serialized as given.
        /// </summary>
        public int AlignmentByte
        {
            get { return this.mAlignmentByte; }
            set { this.mAlignmentByte = value; }
        }
        private int mAlignmentByte;

        public int AlignmentWord
        {
            get { return this.mAlignmentWord; }
            set { this.mAlignmentWord = value; }
        }
        private int mAlignmentWord;

        public int AlignmentLong
        {
            get { return this.mAlignmentLong; }
            set { this.mAlignmentLong = value; }
        }
        private int mAlignmentLong;


        /// <summary>
        /// The property names carry an IEEE suffix and the backing fields do not; the serialization
        /// keys follow the property names, so renaming either property changes the stored key and
        /// stops earlier data from being read.
        /// </summary>
        public int AlignmentFloat32IEEE
        {
            get { return this.mAlignmentFloat32; }
            set { this.mAlignmentFloat32 = value; }
        }
        private int mAlignmentFloat32;

        public int AlignmentFloat64IEEE
        {
            get { return this.mAlignmentFloat64; }
            set { this.mAlignmentFloat64 = value; }
        }
        private int mAlignmentFloat64;

        /// <summary>
        /// Reserved follows the same nullable pattern, with null meaning absent.
        /// </summary>
        public Reserved? Reserved
        {
            get { return this.mReserved; }
            set { this.mReserved = value; }
        }
        private Reserved? mReserved;

        /// <summary>
        /// Starts with every optional element absent and the alignments at 1, 2, 4, 4 and 8 bytes
        /// for byte, word, long, 32-bit float and 64-bit float; a parser is expected to overwrite
        /// only what the entry states.
        /// </summary>
        public RecordLayout(string name)
        {
            // The name is taken as given, with no check for null or whitespace.
            this.mName = name;

            // Every optional element is set to null explicitly. A new element field has to be
            // assigned here and also handled in both serialization methods.
            this.mFunctionValues = null;

            this.mIdentification = null;

            this.mAxisPointsX = null;
            this.mAxisPointsY = null;
            this.mAxisPointsZ = null;

            this.mAxisRescalePointsX = null;
            this.mAxisRescalePointsY = null;
            this.mAxisRescalePointsZ = null;

            this.mNumberAxisPointsX = null;
            this.mNumberAxisPointsY = null;
            this.mNumberAxisPointsZ = null;

            this.mNumberRescaleX = null;
            this.mNumberRescaleY = null;
            this.mNumberRescaleZ = null;

            this.mFixNumberAxisPointsX = null;
            this.mFixNumberAxisPointsY = null;
            this.mFixNumberAxisPointsZ = null;

            this.mSourceAddressX = null;
            this.mSourceAddressY = null;
            this.mSourceAddressZ = null;

            this.mRIPAddressX = null;
            this.mRIPAddressY = null;
            this.mRIPAddressZ = null;
            this.mRIPAddressW = null;

            this.mShiftOperationX = null;
            this.mShiftOperationY = null;
            this.mShiftOperationZ = null;

            this.mOffsetOperationX = null;
            this.mOffsetOperationY = null;
            this.mOffsetOperationZ = null;

            this.mDistanceOperationX = null;
            this.mDistanceOperationY = null;
            this.mDistanceOperationZ = null;

            // These defaults come only from this constructor; the serialization constructor takes
            // the stored values instead, even when they are 0.
            this.mAlignmentByte = 1;

            this.mAlignmentWord = 2;

            this.mAlignmentLong = 4;

            this.mAlignmentFloat32 = 4;

            // The 64-bit float alignment defaults to 8, not 4 like the 32-bit float; a layout
            // that needs another value has to set it explicitly.
            this.mAlignmentFloat64 = 8;

            this.mReserved = null;
        }

        /// <summary>
        /// Rebuilds the value from stored keys alone and does not go through the name constructor,
        /// so none of its defaults apply. Every key must be present, because SerializationInfo
        /// throws SerializationException when a name is not found.
        /// </summary>
        public RecordLayout(SerializationInfo info, StreamingContext context)
        {
            this.mName = info.GetString("Name");

            // An element stored as absent comes back from GetValue as null, and the cast turns it
            // into an empty nullable instead of failing.
            this.mFunctionValues = (FunctionValues?)info.GetValue("FunctionValues", typeof(FunctionValues?));

            this.mIdentification = (Identification?)info.GetValue("Identification", typeof(Identification?));

            this.mAxisPointsX = (AxisPointsX?)info.GetValue("AxisPointsX", typeof(AxisPointsX?));
            this.mAxisPointsY = (AxisPointsY?)info.GetValue("AxisPointsY", typeof(AxisPointsY?));
            this.mAxisPointsZ = (AxisPointsZ?)info.GetValue("AxisPointsZ", typeof(AxisPointsZ?));

            this.mAxisRescalePointsX = (AxisRescalePointsX?)info.GetValue("AxisRescalePointsX", typeof(AxisRescalePointsX?));
            this.mAxisRescalePointsY = (AxisRescalePointsY?)info.GetValue("AxisRescalePointsY", typeof(AxisRescalePointsY?));
            this.mAxisRescalePointsZ = (AxisRescalePointsZ?)info.GetValue("AxisRescalePointsZ", typeof(AxisRescalePointsZ?));

            this.mNumberAxisPointsX = (NumberAxisPointsX?)info.GetValue("NumberAxisPointsX", typeof(NumberAxisPointsX?));
            this.mNumberAxisPointsY = (NumberAxisPointsY?)info.GetValue("NumberAxisPointsY", typeof(NumberAxisPointsY?));
            this.mNumberAxisPointsZ = (NumberAxisPointsZ?)info.GetValue("NumberAxisPointsZ", typeof(NumberAxisPointsZ?));

            this.mNumberRescaleX = (NumberRescaleX?)info.GetValue("NumberRescaleX", typeof(NumberRescaleX?));
            this.mNumberRescaleY = (NumberRescaleY?)info.GetValue("NumberRescaleY", typeof(NumberRescaleY?));
            this.mNumberRescaleZ = (NumberRescaleZ?)info.GetValue("NumberRescaleZ", typeof(NumberRescaleZ?));

            // Every axis group is read with the same pattern, so an axis that was absent when
            // written comes back as null rather than as a zero-filled struct.
            this.mFixNumberAxisPointsX = (FixNumberAxisPointsX?)info.GetValue("FixNumberAxisPointsX", typeof(FixNumberAxisPointsX?));
            this.mFixNumberAxisPointsY = (FixNumberAxisPointsY?)info.GetValue("FixNumberAxisPointsY", typeof(FixNumberAxisPointsY?));
            this.mFixNumberAxisPointsZ = (FixNumberAxisPointsZ?)info.GetValue("FixNumberAxisPointsZ", typeof(FixNumberAxisPointsZ?));

            this.mSourceAddressX = (SourceAddressX?)info.GetValue("SourceAddressX", typeof(SourceAddressX?));
            this.mSourceAddressY = (SourceAddressY?)info.GetValue("SourceAddressY", typeof(SourceAddressY?));
            this.mSourceAddressZ = (SourceAddressZ?)info.GetValue("SourceAddressZ", typeof(SourceAddressZ?));

            // All four RIPAddress keys are read, W included, so data written without the W key
            // fails here.
            this.mRIPAddressX = (RIPAddressX?)info.GetValue("RIPAddressX", typeof(RIPAddressX?));
            this.mRIPAddressY = (RIPAddressY?)info.GetValue("RIPAddressY", typeof(RIPAddressY?));
            this.mRIPAddressZ = (RIPAddressZ?)info.GetValue("RIPAddressZ", typeof(RIPAddressZ?));
            this.mRIPAddressW = (RIPAddressW?)info.GetValue("RIPAddressW", typeof(RIPAddressW?));

            this.mShiftOperationX = (ShiftOperationX?)info.GetValue("ShiftOperationX", typeof(ShiftOperationX?));
            this.mShiftOperationY = (ShiftOperationY?)info.GetValue("ShiftOperationY", typeof(ShiftOperationY?));
            this.mShiftOperationZ = (ShiftOperationZ?)info.GetValue("ShiftOperationZ", typeof(ShiftOperationZ?));

            this.mOffsetOperationX = (OffsetOperationX?)info.GetValue("OffsetOperationX", typeof(OffsetOperationX?));
            this.mOffsetOperationY = (OffsetOperationY?)info.GetValue("OffsetOperationY", typeof(OffsetOperationY?));
            this.mOffsetOperationZ = (OffsetOperationZ?)info.GetValue("OffsetOperationZ", typeof(OffsetOperationZ?));

            this.mDistanceOperationX = (DistanceOperationX?)info.GetValue("DistanceOperationX", typeof(DistanceOperationX?));
            this.mDistanceOperationY = (DistanceOperationY?)info.GetValue("DistanceOperationY", typeof(DistanceOperationY?));
            this.mDistanceOperationZ = (DistanceOperationZ?)info.GetValue("DistanceOperationZ", typeof(DistanceOperationZ?));

            // The alignments are read as Int32 under the same names GetObjectData uses, including
            // the IEEE suffix on the two float keys.
            this.mAlignmentByte = info.GetInt32("AlignmentByte");
            this.mAlignmentWord = info.GetInt32("AlignmentWord");
            this.mAlignmentLong = info.GetInt32("AlignmentLong");

            this.mAlignmentFloat32 = info.GetInt32("AlignmentFloat32IEEE");
            this.mAlignmentFloat64 = info.GetInt32("AlignmentFloat64IEEE");

            // Reading order does not matter to SerializationInfo, because values are found by key
            // and not by position.
            this.mReserved = (Reserved?)info.GetValue("Reserved", typeof(Reserved?));
        }

        /// <summary>
        /// Writes one entry per field under the property name, absent elements included, so the
        /// reading constructor finds every key it asks for.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", this.Name);
            // Nullable structs are boxed when added; an empty one is stored as null and a present
            // one as the boxed struct value.
            info.AddValue("FunctionValues", this.FunctionValues);
            info.AddValue("Identification", this.Identification);
            info.AddValue("AxisPointsX", this.AxisPointsX);
            info.AddValue("AxisPointsY", this.AxisPointsY);
            info.AddValue("AxisPointsZ", this.AxisPointsZ);
            info.AddValue("AxisRescalePointsX", this.AxisRescalePointsX);
            info.AddValue("AxisRescalePointsY", this.AxisRescalePointsY);
            info.AddValue("AxisRescalePointsZ", this.AxisRescalePointsZ);
            info.AddValue("NumberAxisPointsX", this.NumberAxisPointsX);
            info.AddValue("NumberAxisPointsY", this.NumberAxisPointsY);
            info.AddValue("NumberAxisPointsZ", this.NumberAxisPointsZ);
            info.AddValue("NumberRescaleX", this.NumberRescaleX);
            info.AddValue("NumberRescaleY", this.NumberRescaleY);
            info.AddValue("NumberRescaleZ", this.NumberRescaleZ);
            info.AddValue("FixNumberAxisPointsX", this.FixNumberAxisPointsX);
            info.AddValue("FixNumberAxisPointsY", this.FixNumberAxisPointsY);
            info.AddValue("FixNumberAxisPointsZ", this.FixNumberAxisPointsZ);
            info.AddValue("SourceAddressX", this.SourceAddressX);
            info.AddValue("SourceAddressY", this.SourceAddressY);
            info.AddValue("SourceAddressZ", this.SourceAddressZ);
            info.AddValue("RIPAddressX", this.RIPAddressX);
            info.AddValue("RIPAddressY", this.RIPAddressY);
            info.AddValue("RIPAddressZ", this.RIPAddressZ);
            info.AddValue("RIPAddressW", this.RIPAddressW);
            info.AddValue("ShiftOperationX", this.ShiftOperationX);
            info.AddValue("ShiftOperationY", this.ShiftOperationY);
            info.AddValue("ShiftOperationZ", this.ShiftOperationZ);
            info.AddValue("OffsetOperationX", this.OffsetOperationX);
            info.AddValue("OffsetOperationY", this.OffsetOperationY);
            info.AddValue("OffsetOperationZ", this.OffsetOperationZ);
            info.AddValue("DistanceOperationX", this.DistanceOperationX);
            info.AddValue("DistanceOperationY", this.DistanceOperationY);
            info.AddValue("DistanceOperationZ", this.DistanceOperationZ);
            // The alignments are written even when they still hold the constructor defaults, so a
            // round trip reproduces them exactly.
            info.AddValue("AlignmentByte", this.AlignmentByte);
            info.AddValue("AlignmentWord", this.AlignmentWord);
            info.AddValue("AlignmentLong", this.AlignmentLong);

            // These two keys must match the strings read in the serialization constructor; a
            // mismatch shows up only on reading, as a SerializationException.
            info.AddValue("AlignmentFloat32IEEE", this.AlignmentFloat32IEEE);
            info.AddValue("AlignmentFloat64IEEE", this.AlignmentFloat64IEEE);
            // Any element added to the struct must be written here as well as read back. Read but
            // not written, it makes reading throw; written but not read, it is lost on a round
            // trip.
            info.AddValue("Reserved", this.Reserved);
        }
    }
}
