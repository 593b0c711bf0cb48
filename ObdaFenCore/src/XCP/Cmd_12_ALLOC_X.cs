/*
 * Defines get-only value types for optional axis settings (extended limits, dependent and virtual
 * characteristic formulas, and three forms of fixed axis point data), plus AxisDescription, which
 * holds them next to its required axis values. Each type implements ISerializable in two halves:
 * GetObjectData writes every field under a string key, and the (SerializationInfo,
 * StreamingContext) constructor reads the same keys back, so the two must change together.
 * AxisDescription keeps the smaller structs in nullable fields, where null means the item was
 * never set; a null is written and read back as null. Its six constructor values have no setters,
 * while the optional items can be set afterwards and start out null or false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace ObdaFen.Core.XCP
{
    #region PUBLIC SERIALIZABLE STRUCTS

    /// <summary>
    /// A lower and upper bound fixed at construction. No order between them is checked, so the
    /// values are stored exactly as given.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct ExtendedLimits : ISerializable
    {
        private float mLowerLimit;
        private float mUpperLimit;

        public float LowerLimit
        {
            get { return mLowerLimit; }
        }

        public float UpperLimit
        {
            get { return mUpperLimit; }
        }

        /**
         * Constructors
         */

        public ExtendedLimits(float lowerlimit, float upperlimit)
        {
            this.mLowerLimit = lowerlimit;
            this.mUpperLimit = upperlimit;
        }

        /// <summary>
        /// Deserialization constructor called by the formatter. It reads the keys written by
        /// GetObjectData below, and GetSingle throws SerializationException when a key is missing,
        /// so renaming a key on only one side stops stored data from loading.
        /// </summary>
        public ExtendedLimits(SerializationInfo info, StreamingContext context)
        {
            this.mLowerLimit = info.GetSingle("LowerLimit");
            this.mUpperLimit = info.GetSingle("UpperLimit");
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These key names must match the ones read in the deserialization constructor. The
            // values come through the public getters, which return the backing fields unchanged.
            info.AddValue("LowerLimit", this.LowerLimit);
            info.AddValue("UpperLimit", this.UpperLimit);
        }
    }

    #endregion PUBLIC SERIALIZABLE STRUCTS

    #region PUBLIC SERIALIZABLE CLASSES

    /// <summary>
    /// A pair of strings, a formula and a characteristic name, fixed at construction and stored as
    /// given with no parsing or checking.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct DependentCharacteristic : ISerializable
    {
        private string mFormula;
        private string mCharacteristic;

        public string Formula
        {
            get { return mFormula; }
        }

        public string Characteristic
        {
            get { return mCharacteristic; }
        }

        /**
         * Constructors
         */

        public DependentCharacteristic(string formula, string characteristic)
        {
            this.mFormula = formula;
            this.mCharacteristic = characteristic;
        }

        /// <summary>
        /// Reads back the two string keys that GetObjectData writes, in the same names.
        /// </summary>
        public DependentCharacteristic(SerializationInfo info, StreamingContext context)
        {
            this.mFormula = info.GetString("Formula");
            this.mCharacteristic = info.GetString("Characteristic");
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Formula", this.Formula);
            info.AddValue("Characteristic", this.Characteristic);
        }
    }

    /// <summary>
    /// Same fields and key names as DependentCharacteristic, but it is a separate type, so a value
    /// of one cannot be used where the other is expected.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct VirtualCharacteristic : ISerializable
    {
        private string mFormula;
        private string mCharacteristic;

        public string Formula
        {
            get { return mFormula; }
        }

        public string Characteristic
        {
            get { return mCharacteristic; }
        }

        /**
         * Constructors
         */

        public VirtualCharacteristic(string formula, string characteristic)
        {
            this.mFormula = formula;
            this.mCharacteristic = characteristic;
        }

        public VirtualCharacteristic(SerializationInfo info, StreamingContext context)
        {
            this.mFormula = info.GetString("Formula");
            this.mCharacteristic = info.GetString("Characteristic");
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Formula", this.Formula);
            info.AddValue("Characteristic", this.Characteristic);
        }
    }

    /// <summary>
    /// Three integers fixed at construction. None of them is range-checked; for example, a zero or
    /// negative point count is kept as is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct FixAxisPar : ISerializable
    {
        private int mOffset;
        private int mShift;
        private int mNumberOfAxisPoints;

        public int Offset
        {
            get { return mOffset; }
        }

        public int Shift
        {
            get { return mShift; }
        }

        public int NumberOfAxisPoints
        {
            get { return mNumberOfAxisPoints; }
        }

        /**
         * Constructors
         */

        public FixAxisPar(int offset, int shift, int numberofaxispoints)
        {
            this.mOffset = offset;
            this.mShift = shift;
            this.mNumberOfAxisPoints = numberofaxispoints;
        }

        /// <summary>
        /// Each key is read with GetInt32, which converts the stored value to int or throws when
        /// the key is absent.
        /// </summary>
        public FixAxisPar(SerializationInfo info, StreamingContext context)
        {
            this.mOffset = info.GetInt32("Offset");
            this.mShift = info.GetInt32("Shift");
            this.mNumberOfAxisPoints = info.GetInt32("NumberOfAxisPoints");
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Offset", this.Offset);
            info.AddValue("Shift", this.Shift);
            info.AddValue("NumberOfAxisPoints", this.NumberOfAxisPoints);
        }
    }

    /// <summary>
    /// Same layout as FixAxisPar with Distance in place of Shift. The serialized keys differ only
    /// in "Distance" versus "Shift".
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct FixAxisParDist : ISerializable
    {
        private int mOffset;
        private int mDistance;
        private int mNumberOfAxisPoints;

        public int Offset
        {
            get { return mOffset; }
        }

        public int Distance
        {
            get { return mDistance; }
        }

        public int NumberOfAxisPoints
        {
            get { return mNumberOfAxisPoints; }
        }

        /**
         * Constructors
         */

        public FixAxisParDist(int offset, int distance, int numberofaxispoints)
        {
            this.mOffset = offset;
            this.mDistance = distance;
            this.mNumberOfAxisPoints = numberofaxispoints;
        }

        public FixAxisParDist(SerializationInfo info, StreamingContext context)
        {
            this.mOffset = info.GetInt32("Offset");
            this.mDistance = info.GetInt32("Distance");
            this.mNumberOfAxisPoints = info.GetInt32("NumberOfAxisPoints");
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Offset", this.Offset);
            info.AddValue("Distance", this.Distance);
            info.AddValue("NumberOfAxisPoints", this.NumberOfAxisPoints);
        }
    }

    /// <summary>
    /// An explicit list of axis point values. A default instance, built without the constructor,
    /// holds a null list.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct FixAxisParList : ISerializable
    {
        private List<float> mAxisPointsValues;

        public List<float> AxisPointsValues
        {
            // Returns the internal list itself, so callers can add or remove points and the change
            // is seen by every copy of this struct sharing that list.
            get { return mAxisPointsValues; }
        }

        /**
         * Constructors
         */

        public FixAxisParList(List<float> values)
        {
            // Copies the caller's list, so later edits to the argument are not seen here. A null
            // argument makes the List constructor throw ArgumentNullException.
            this.mAxisPointsValues = new List<float>(values);
        }

        public FixAxisParList(SerializationInfo info, StreamingContext context)
        {
            // The list is stored as one object value, so GetValue with its type and a cast
            // recovers the whole List<float>.
            this.mAxisPointsValues = (List<float>)info.GetValue("AxisPointsValues", typeof(List<float>));
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the list under the same key the deserialization constructor reads.
            info.AddValue("AxisPointsValues", AxisPointsValues);
        }
    }

    /// <summary>
    /// Gathers an axis's required settings with its optional ones. As a struct it is copied on
    /// assignment, so a setter changes only the copy it is called on; a value taken from a
    /// collection or another property must be written back.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct AxisDescription : ISerializable
    {
        #region PRIVATE FIELDS

        /// <summary>
        /// These six fields are set only by the constructors and have no setters.
        /// </summary>
        private AXIS_ATTRIBUTE mAxisAttribute;
        private string mInputQuantity;
        private string mConversion;
        private int mMaxAxisPoints;
        private float mLowerLimit;
        private float mUpperLimit;
        private bool mIsReadOnly;
        private string mFormat;
        /// <summary>
        /// From here on, each field is optional, and null means the item was not given.
        /// </summary>
        private Annotation? mAnnotation;
        private string mAxisPointsRef;
        private float? mMaxGradient;
        private MOTOTONY? mMonotony;
        private BYTE_ORDER? mByteOrder;
        private FixAxisPar? mFixAxisPar;
        private FixAxisParDist? mFixAxisParDist;
        private FixAxisParList? mFixAxisParList;
        private DEPOSIT? mDeposit;
        private ExtendedLimits? mExtendedLimits;
        private string mCurveAxisRef;

        #endregion

        public AXIS_ATTRIBUTE AxisAttribute
        {
            get { return mAxisAttribute; }
        }

        public string InputQuantity
        {
            get { return mInputQuantity; }
        }

        public string Conversion
        {
            get { return mConversion; }
        }

        public int MaxAxisPoints
        {
            get { return mMaxAxisPoints; }
        }

        public float LowerLimit
        {
            get { return mLowerLimit; }
        }

        public float UpperLimit
        {
            get { return mUpperLimit; }
        }

        /// <summary>
        /// Unlike the fields above, this flag has a setter. It starts false in the value
        /// constructor.
        /// </summary>
        public bool IsReadOnly
        {
            get { return mIsReadOnly; }
            set { mIsReadOnly = value; }
        }

        public string Format
        {
            get { return mFormat; }
            set { mFormat = value; }
        }

        public Annotation? Annotation
        {
            get { return mAnnotation; }
            set { mAnnotation = value; }
        }

        public string AxisPointsReference
        {
            get { return mAxisPointsRef; }
            set { mAxisPointsRef = value; }
        }

        public float? MaxGradient
        {
            get { return mMaxGradient; }
            set { mMaxGradient = value; }
        }

        public MOTOTONY? Monotony
        {
            get { return mMonotony; }
            set { mMonotony = value; }
        }

        public BYTE_ORDER? ByteOrder
        {
            get { return mByteOrder; }
            set { mByteOrder = value; }
        }

        public FixAxisPar? FixAxisPar
        {
            get { return mFixAxisPar; }
            set { mFixAxisPar = value; }
        }

        public FixAxisParDist? FixAxisParDist
        {
            get { return mFixAxisParDist; }
            set { mFixAxisParDist = value; }
        }

        public FixAxisParList? FixAxisParList
        {
            get { return mFixAxisParList; }
            set { mFixAxisParList = value; }
        }

        public DEPOSIT? Deposit
        {
            get { return mDeposit; }
            set { mDeposit = value; }
        }

        public ExtendedLimits? ExtendedLimits
        {
            get { return mExtendedLimits; }
            set { mExtendedLimits = value; }
        }

        public string CurveAxisReference
        {
            get { return mCurveAxisRef; }
            set { mCurveAxisRef = value; }
        }

        /**
         * Constructors
         */

        public AxisDescription(AXIS_ATTRIBUTE attribute, String inputquantity, String conversion, int maxpoints, float lowerlimit, float upperlimit)
        {
            // The six required values are stored as passed. Nothing is checked, including whether
            // lowerlimit is below upperlimit or maxpoints is positive.
            this.mAxisAttribute = attribute;
            this.mInputQuantity = inputquantity;
            this.mConversion = conversion;
            this.mMaxAxisPoints = maxpoints;
            this.mLowerLimit = lowerlimit;
            this.mUpperLimit = upperlimit;
            // Every optional item is cleared here, so a new description has no optional parts
            // until the setters are used.
            this.mIsReadOnly = false;
            this.mFormat = null;
            this.mAnnotation = null;
            this.mAxisPointsRef = null;
            this.mMaxGradient = null;
            this.mMonotony = null;
            this.mByteOrder = null;
            this.mFixAxisPar = null;
            this.mFixAxisParDist = null;
            this.mFixAxisParList = null;
            this.mDeposit = null;
            this.mExtendedLimits = null;
            this.mCurveAxisRef = null;
        }

        /// <summary>
        /// Nullable items are read with GetValue using the nullable type and then cast, so an entry
        /// stored as null comes back as null. A set struct item is rebuilt through that struct's
        /// own deserialization constructor.
        /// </summary>
        public AxisDescription(SerializationInfo info, StreamingContext context)
        {
            // The enum is read as an object and cast back to AXIS_ATTRIBUTE.
            this.mAxisAttribute = (AXIS_ATTRIBUTE)info.GetValue("AxisAttribute", typeof(AXIS_ATTRIBUTE));
            this.mInputQuantity = info.GetString("InputQuantity");
            this.mConversion = info.GetString("Conversion");
            this.mMaxAxisPoints = info.GetInt32("MaxAxisPoints");
            this.mLowerLimit = info.GetSingle("LowerLimit");
            this.mUpperLimit = info.GetSingle("UpperLimit");
            this.mIsReadOnly = info.GetBoolean("IsReadOnly");
            this.mFormat = info.GetString("Format");
            this.mAnnotation = (Annotation?)info.GetValue("Annotation", typeof(Annotation?));
            // The key follows the property name "AxisPointsReference", not the field name.
            this.mAxisPointsRef = info.GetString("AxisPointsReference");
            this.mMaxGradient = (float?)info.GetValue("MaxGradient", typeof(float?));
            this.mMonotony = (MOTOTONY?)info.GetValue("Monotony", typeof(MOTOTONY?));
            this.mByteOrder = (BYTE_ORDER?)info.GetValue("ByteOrder", typeof(BYTE_ORDER?));
            this.mFixAxisPar = (FixAxisPar?)info.GetValue("FixAxisPar", typeof(FixAxisPar?));
            this.mFixAxisParDist = (FixAxisParDist?)info.GetValue("FixAxisParDist", typeof(FixAxisParDist?));
            this.mFixAxisParList = (FixAxisParList?)info.GetValue("FixAxisParList", typeof(FixAxisParList?));
            this.mDeposit = (DEPOSIT?)info.GetValue("Deposit", typeof(DEPOSIT?));
            this.mExtendedLimits = (ExtendedLimits?)info.GetValue("ExtendedLimits", typeof(ExtendedLimits?));
            this.mCurveAxisRef = info.GetString("CurveAxisReference");
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes all nineteen fields, one key each, matching the deserialization constructor.
            // A nullable with no value is stored as null; a set one is boxed, and a struct inside
            // it then serializes through its own GetObjectData.
            info.AddValue("AxisAttribute", this.AxisAttribute);
            info.AddValue("InputQuantity", this.InputQuantity);
            info.AddValue("Conversion", this.Conversion);
            info.AddValue("MaxAxisPoints", this.MaxAxisPoints);
            info.AddValue("LowerLimit", this.LowerLimit);
            info.AddValue("UpperLimit", this.UpperLimit);
            info.AddValue("IsReadOnly", this.IsReadOnly);
            info.AddValue("Format", this.Format);
            info.AddValue("Annotation", this.Annotation);
            info.AddValue("AxisPointsReference", this.AxisPointsReference);
            info.AddValue("MaxGradient", this.MaxGradient);
            info.AddValue("Monotony", this.Monotony);
            info.AddValue("ByteOrder", this.ByteOrder);
            info.AddValue("FixAxisPar", this.FixAxisPar);
            info.AddValue("FixAxisParDist", this.FixAxisParDist);
            info.AddValue("FixAxisParList", this.FixAxisParList);
            info.AddValue("Deposit", this.Deposit);
            info.AddValue("ExtendedLimits", this.ExtendedLimits);
            // Uses the property-name key "CurveAxisReference", which the deserialization
            // constructor reads back.
            info.AddValue("CurveAxisReference", this.CurveAxisReference);
        }
    }

    #endregion PUBLIC SERIALIZABLE CLASSES
}
