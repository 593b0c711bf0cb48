/*
 * Defines two serializable value types: Annotation, a settable set of label, origin and text
 * strings, and MatrixDim, a get-only X, Y, Z size with helpers that classify its shape and count
 * its elements. Each writes its fields under string keys in GetObjectData and reads the same keys
 * back in its deserialization constructor.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace ObdaFen.Core.XCP
{
    #region PUBLIC SERIALIZABLE STRUCTS

    /// <summary>
    /// Annotation has only the deserialization constructor. A new value therefore starts as the
    /// default, with all three strings null, and is filled in through the setters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct Annotation : ISerializable
    {
        private string mLabel;
        private string mOrigin;
        private string mText;

        public string Label
        {
            get { return mLabel; }
            set { mLabel = value; }
        }

        public string Origin
        {
            get { return mOrigin; }
            set { mOrigin = value; }
        }

        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }

        /**
         * Constructors
         */

        public Annotation(SerializationInfo info, StreamingContext context)
        {
            // Reads back the keys written by GetObjectData below. Renaming one side only makes
            // deserialization throw.
            this.mLabel = info.GetString("Label");
            this.mOrigin = info.GetString("Origin");
            this.mText = info.GetString("Text");
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Label", Label);
            info.AddValue("Origin", Origin);
            info.AddValue("Text", Text);
        }
    }

    #endregion PUBLIC SERIALIZABLE STRUCTS

    #region PUBLIC SERIALIZABLE CLASSES

    /// <summary>
    /// Three dimension sizes fixed at construction. For any value, exactly one of IsScalar,
    /// Is1DVector, Is2DVector and Is3DVector is true, chosen by how many sizes exceed 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct MatrixDim : ISerializable
    {
        private int mX;
        private int mY;
        private int mZ;

        public int X
        {
            get { return mX; }
        }

        public int Y
        {
            get { return mY; }
        }

        public int Z
        {
            get { return mZ; }
        }

        /**
         * Item of 0x1 x 0x1 x 0x1 dimensions
         */
        public static MatrixDim Scalar = new MatrixDim(1, 1, 1);

        /// <summary>
        /// A size of 0 or below counts like 1, so (0, 1, 1) is scalar as well as (1, 1, 1).
        /// </summary>
        public bool IsScalar
        {
            get
            {
                return X <= 1 && Y <= 1 && Z <= 1;
            }
        }

        /// <summary>
        /// True when exactly one size exceeds 1, for example (5, 1, 1) or (1, 1, 7).
        /// </summary>
        public bool Is1DVector
        {
            get
            {
                return (X > 1 && Y <= 1 && Z <= 1) || (X <= 1 && Y > 1 && Z <= 1) || (X <= 1 && Y <= 1 && Z > 1);
            }
        }

        /// <summary>
        /// True when exactly two sizes exceed 1: (3, 4, 1) gives true, while (3, 4, 2) gives false.
        /// </summary>
        public bool Is2DVector
        {
            get
            {
                return (X > 1 && Y > 1 && Z <= 1) || (X > 1 && Y <= 1 && Z > 1) || (X <= 1 && Y > 1 && Z > 1);
            }
        }

        public bool Is3DVector
        {
            get
            {
                return X > 1 && Y > 1 && Z > 1;
            }
        }

        /// <summary>
        /// Plain int product: (3, 4, 1) gives 12, and any zero size gives 0.
        /// </summary>
        public int TotalNumberOfElements
        {
            get
            {
                return X * Y * Z;
            }
        }

        /**
         * Constructors
         */

        public MatrixDim(int x, int y, int z)
        {
            this.mX = x;
            this.mY = y;
            this.mZ = z;
        }

        public MatrixDim(SerializationInfo info, StreamingContext context)
        {
            this.mX = info.GetInt32("X");
            this.mY = info.GetInt32("Y");
            this.mZ = info.GetInt32("Z");
        }

        /**
         * Overriden
         */

        public override string ToString()
        {
            // Z is printed only when all three sizes exceed 1, so (2, 3, 4) prints "2x3x4", while
            // (3, 4, 1) prints "3x4" and (1, 1, 7) prints "1x1".
            return Is3DVector ? String.Format("{0}x{1}x{2}", X.ToString(), Y.ToString(), Z.ToString()) : String.Format("{0}x{1}", X.ToString(), Y.ToString());
        }

        /**
         * Serializable object
         */

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("X", this.X);
            info.AddValue("Y", this.Y);
            info.AddValue("Z", this.Z);
        }
    }

    #endregion
}
