/*
 * Holds one named function entry as a serializable value type, with optional annotation,
 * characteristic, measurement and sub-function items and a version string. The two-argument
 * constructor sets the empty starting state, and both copy constructors chain onto it before
 * taking the remaining fields from their source. GetObjectData writes each field under a string
 * key and the SerializationInfo constructor reads the same keys back, so the two key lists must
 * stay identical.
 */
using System;
using System.Runtime.Serialization;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Because Function is a struct, the setters act on whatever copy they are called through;
    /// setting Parent on an element read out of a list leaves the stored element unchanged unless
    /// the copy is written back.
    /// </summary>
    [Serializable()]
    public struct Function : ISerializable
    {
        public string Name
        {
            get { return this.mName; }
        }
        private string mName;

        public string LongIdentifier
        {
            get { return this.mLongIdentifier; }
        }
        private string mLongIdentifier;

        public string Parent
        {
            get { return this.mParent; }
            set { this.mParent = value; }
        }
        private string mParent;

        /// <summary>
        /// Null, empty and whitespace-only all count as no parent, so the empty Parent set by the
        /// two-argument constructor reports false, and so does Parent set to spaces.
        /// </summary>
        public bool HasParent
        {
            get { return (!string.IsNullOrWhiteSpace(this.mParent)); }
        }

        /// <summary>
        /// Each optional item is a nullable struct, with null marking it absent; the getter hands
        /// out a copy, so changing a member of the returned value does not update this Function.
        /// </summary>
        public Annotation? Annotation
        {
            get { return this.mAnnotation; }
            set { this.mAnnotation = value; }
        }
        private Annotation? mAnnotation;

        public DefCharacteristic? DefCharacteristic
        {
            get { return this.mDefCharacteristic; }
            set { this.mDefCharacteristic = value; }
        }
        private DefCharacteristic? mDefCharacteristic;

        public RefCharacteristic? RefCharacteristic
        {
            get { return this.mRefCharacteristic; }
            set { this.mRefCharacteristic = value; }
        }
        private RefCharacteristic? mRefCharacteristic;

        public InMeasurement? InMeasurement
        {
            get { return this.mInMeasurement; }
            set { this.mInMeasurement = value; }
        }
        private InMeasurement? mInMeasurement;

        public OutMeasurement? OutMeasurement
        {
            get { return this.mOutMeasurement; }
            set { this.mOutMeasurement = value; }
        }
        private OutMeasurement? mOutMeasurement;

        public LocMeasurement? LocMeasurement
        {
            get { return this.mLocMeasurement; }
            set { this.mLocMeasurement = value; }
        }
        private LocMeasurement? mLocMeasurement;

        public SubFunction? SubFunction
        {
            get { return this.mSubFunction; }
            set { this.mSubFunction = value; }
        }
        private SubFunction? mSubFunction;

        public string FunctionVersion
        {
            get { return this.mFunctionVersion; }
            set { this.mFunctionVersion = value; }
        }
        private string mFunctionVersion;

        /// <summary>
        /// Parent starts empty while FunctionVersion starts null, so readers of FunctionVersion
        /// must allow null; a new field has to be assigned here too, since the copy constructors
        /// start from this state.
        /// </summary>
        public Function(string name, string longidentifier)
        {
            this.mName = name;
            this.mLongIdentifier = longidentifier;
            this.mParent = "";

            this.mAnnotation = null;
            this.mDefCharacteristic = null;
            this.mRefCharacteristic = null;
            this.mInMeasurement = null;
            this.mOutMeasurement = null;
            this.mLocMeasurement = null;
            this.mSubFunction = null;

            this.mFunctionVersion = null;
        }

        /// <summary>
        /// This is a shallow copy: the nullable members are copied as struct values and the strings
        /// are shared references.
        /// </summary>
        public Function(Function function)
            : this(function.Name, function.LongIdentifier)
        {
            this.mParent = function.Parent;

            this.mAnnotation = function.Annotation;
            this.mDefCharacteristic = function.DefCharacteristic;
            this.mRefCharacteristic = function.RefCharacteristic;
            this.mInMeasurement = function.InMeasurement;
            this.mOutMeasurement = function.OutMeasurement;
            this.mLocMeasurement = function.LocMeasurement;
            this.mSubFunction = function.SubFunction;

            this.mFunctionVersion = function.FunctionVersion;
        }

        /// <summary>
        /// Only Parent differs from the source; passing null or whitespace gives a copy whose
        /// HasParent is false.
        /// </summary>
        public Function(Function function, string parent)
            : this(function)
        {
            this.mParent = parent;
        }

        /// <summary>
        /// Each key must be present, because SerializationInfo throws SerializationException for a
        /// missing name.
        /// </summary>
        public Function(SerializationInfo info, StreamingContext context)
        {
            this.mName = info.GetString("Name");
            this.mLongIdentifier = info.GetString("LongIdentifier");
            this.mParent = info.GetString("Parent");

            // An absent item stored as null comes back as a null object, and the cast turns it
            // into an empty nullable.
            this.mAnnotation = (Annotation?)info.GetValue("Annotation", typeof(Annotation?));
            this.mDefCharacteristic = (DefCharacteristic?)info.GetValue("DefCharacteristic", typeof(DefCharacteristic?));
            this.mRefCharacteristic = (RefCharacteristic?)info.GetValue("RefCharacteristic", typeof(RefCharacteristic?));
            this.mInMeasurement = (InMeasurement?)info.GetValue("InMeasurement", typeof(InMeasurement?));
            this.mOutMeasurement = (OutMeasurement?)info.GetValue("OutMeasurement", typeof(OutMeasurement?));
            this.mLocMeasurement = (LocMeasurement?)info.GetValue("LocMeasurement", typeof(LocMeasurement?));
            this.mSubFunction = (SubFunction?)info.GetValue("SubFunction", typeof(SubFunction?));
            this.mFunctionVersion = info.GetString("FunctionVersion");
        }

        /// <summary>
        /// An empty nullable is boxed to null, so absent items are still written and the
        /// constructor above always finds their keys.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", this.Name);
            info.AddValue("LongIdentifier", this.LongIdentifier);
            info.AddValue("Parent", this.Parent);

            info.AddValue("Annotation", this.Annotation);
            info.AddValue("DefCharacteristic", this.DefCharacteristic);
            info.AddValue("RefCharacteristic", this.RefCharacteristic);
            info.AddValue("InMeasurement", this.InMeasurement);
            info.AddValue("OutMeasurement", this.OutMeasurement);
            info.AddValue("LocMeasurement", this.LocMeasurement);
            info.AddValue("SubFunction", this.SubFunction);

            info.AddValue("FunctionVersion", this.FunctionVersion);
        }
    }
}
