/*
 * Checks a size of up to three axes and classifies it once, at construction, into a dimension
 * count and a matrix kind, which read-only properties expose. A zero y or z is accepted and stored
 * as 1, so (4,0,0) becomes (4,1,1). Any z above 1 gives a three-dimensional Matrix3D. Otherwise x
 * and y choose between scalar, column vector, row vector and matrix. The static Scalar field holds
 * a single shared (1,1,1) instance.
 */
using System;
using ObdaFen.Common.Enumerations;
using System.Linq;

namespace ObdaFen.Common.Data
{
    public sealed class DataSourceDimensions
    {
        #region Constructors...

        /// <summary>
        /// x must be at least 1, while y and z may be 0 and default to 1, so new
        /// DataSourceDimensions(5) describes a 5 by 1 by 1 shape.
        /// </summary>
        public DataSourceDimensions(int x, int y = 1, int z = 1)
        {
            if (x <= 0)
                throw new ArgumentOutOfRangeException("x", x, "Input argument must be greater than 0!");

            if (y < 0)
                throw new ArgumentOutOfRangeException("y", y, "Input argument must be greater than or equal to 0!");

            if (z < 0)
                throw new ArgumentOutOfRangeException("z", z, "Input argument must be greater than or equal to 0!");

            // Zero is promoted only after validation, so the stored tuple and the classification
            // below never see a 0 on any axis.
            y = Math.Max(y, 1);
            z = Math.Max(z, 1);

            mDimensions = new Tuple<int, int, int>(x, y, z);

            //Determine the kind of data source
            if (x == 1)
            {
                // With x and y both 1, the shape is a single element when z is 1 and otherwise a
                // stack along z, e.g. (1,1,4).
                if (y == 1)
                {
                    if (z == 1)
                    {
                        mDimensionType = DataSourceDimensionType.OneDimensional;
                        mMatrixType = DataSourceMatrixType.Scalar;
                    }

                    else
                    {
                        mDimensionType = DataSourceDimensionType.ThreeDimensional;
                        mMatrixType = DataSourceMatrixType.Matrix3D;
                    }
                }

                else
                {
                    // With x = 1 and y > 1, the shape is tall and one wide, so (1,5,1) is
                    // classified as a column vector.
                    if (z == 1)
                    {
                        mDimensionType = DataSourceDimensionType.TwoDimensional;
                        mMatrixType = DataSourceMatrixType.ColumnVector;
                    }

                    else
                    {
                        mDimensionType = DataSourceDimensionType.ThreeDimensional;
                        mMatrixType = DataSourceMatrixType.Matrix3D;
                    }
                }
            }

            else
            {
                // With x > 1 and y = 1, the shape is wide and one tall, so (5,1,1) is a row vector
                // and (5,1,3) is three-dimensional.
                if (y == 1)
                {
                    if (z == 1)
                    {
                        mDimensionType = DataSourceDimensionType.TwoDimensional;
                        mMatrixType = DataSourceMatrixType.RowVector;
                    }

                    else
                    {
                        mDimensionType = DataSourceDimensionType.ThreeDimensional;
                        mMatrixType = DataSourceMatrixType.Matrix3D;
                    }
                }

                else
                {
                    // Both x and y above 1 give a plain matrix such as (3,4,1), unless z adds a
                    // third axis.
                    if (z == 1)
                    {
                        mDimensionType = DataSourceDimensionType.TwoDimensional;
                        mMatrixType = DataSourceMatrixType.Matrix;
                    }

                    else
                    {
                        mDimensionType = DataSourceDimensionType.ThreeDimensional;
                        mMatrixType = DataSourceMatrixType.Matrix3D;
                    }
                }
            }
        }

        #endregion

        #region Members...

        private Tuple<int, int, int> mDimensions;

        private DataSourceDimensionType mDimensionType;
        private DataSourceMatrixType mMatrixType;

        #endregion

        #region Properties...

        /// <summary>
        /// Item1 to Item3 are x, y and z after promotion, so none of them is ever below 1.
        /// </summary>
        public Tuple<int, int, int> Dimensions { get { return mDimensions; } }

        public DataSourceDimensionType DimensionType { get { return mDimensionType; } }

        public DataSourceMatrixType MatrixType { get { return mMatrixType; } }

        #endregion

        #region Static Members...

        /// <summary>
        /// Built once when the class is first used; every read of this field returns that same
        /// (1,1,1) object.
        /// </summary>
        public static DataSourceDimensions Scalar = new DataSourceDimensions(1, 1, 1);

        #endregion
    }
}
