using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// This class represents a double matrix
    /// </summary>
    public sealed class MatDoubleMatrix : MatMatrix
    {
        /// <summary>
        /// Only miDouble is written; the constructors set mDataType explicitly instead of reading
        /// this constant.
        /// </summary>
        private const MatFileDataTypes DATATYPE = MatFileDataTypes.miDouble;
        private const Int32 DATATYPE_BYTE_SIZE = 8;

        /// <summary>
        /// Number of rows in this matrix
        /// </summary>
        public override int Rows
        {
            get
            {
                return this.GetRowCount();
            }
        }

        /// <summary>
        /// Number of columns in this matrix
        /// </summary>
        public override int Columns
        {
            get
            {
                return this.GetColumnCount();
            }
        }
        /// <summary>
        /// Gets a single element from the array by using the [row,column] index pair
        /// </summary>
        /// <param name="row">Row</param>
        /// <param name="column">Column</param>
        /// <returns>The element at the specified index position</returns>
        public double this[int row, int column]
        {
            get
            {
                // Exactly one of the four backing fields is set by each constructor, so the first
                // non-null one decides the shape. The duplicated HasValue test behaves like a
                // single check.
                if (this.mScalar.HasValue && this.mScalar.HasValue)
                {
                    if (row != 0 || column != 0)
                    {
                        throw new ArgumentOutOfRangeException("Invalid row/column index.");
                    }

                    return this.mScalar.Value;
                }
                else if (this.m1DVector != null)
                {
                    // A 1D vector is 1 x N when built as a row array and N x 1 otherwise, so only
                    // index 0 is valid on the other axis.
                    if (this.Rows == 1 && this.Columns >= 1)
                    {
                        if (row != 0 || column < 0 || column >= this.m1DVector.Count())
                        {
                            throw new ArgumentOutOfRangeException("Invalid row/column index.");
                        }

                        return this.m1DVector.ElementAt(column);
                    }
                    else if (this.Columns == 1 && this.Rows >= 1)
                    {
                        if (column != 0 || row < 0 || row >= this.m1DVector.Count())
                        {
                            throw new ArgumentOutOfRangeException("Invalid row/column index.");
                        }

                        return this.m1DVector.ElementAt(row);
                    }
                }
                else if (this.mKeyValueVector != null)
                {
                    // A key/value vector is 2 x N when transposed, with keys in row 0 and values
                    // in row 1, and N x 2 otherwise, with keys in column 0 and values in column 1.
                    if (this.mTranpose == true)
                    {
                        if (row < 0 || row > 1 || column < 0 || column >= this.mKeyValueVector.Count())
                        {
                            throw new ArgumentOutOfRangeException("Invalid row/column index.");
                        }

                        return row == 0 ? this.mKeyValueVector.ElementAt(column).Key : this.mKeyValueVector.ElementAt(column).Value;
                    }
                    else
                    {
                        if (column < 0 || column > 1 || row < 0 || row >= this.mKeyValueVector.Count())
                        {
                            throw new ArgumentOutOfRangeException("Invalid row/column index.");
                        }

                        return column == 0 ? this.mKeyValueVector.ElementAt(row).Key : this.mKeyValueVector.ElementAt(row).Value;
                    }
                }
                else if (this.mMatrix != null)
                {
                    // For a stored 2D array, Rows and Columns already account for transposition,
                    // and the lookup swaps the indices into mMatrix for a transposed matrix.
                    if (row < 0 || row >= this.Rows || column < 0 || column >= this.Columns)
                    {
                        throw new ArgumentOutOfRangeException("Invalid row/column index.");
                    }

                    return this.mTranpose == true ? this.mMatrix[column, row] : this.mMatrix[row, column];
                }

                // This is reached when no backing field is set, or when a vector's shape matches
                // neither branch.
                throw new ArgumentOutOfRangeException("Invalid row/column index.");
            }
        }

        #region Backing Fields
        private double? mScalar;
        private IEnumerable<double> m1DVector;
        private IEnumerable<KeyValuePair<double, double>> mKeyValueVector;
        private double[,] mMatrix;
        #endregion

        /// <summary>
        /// Constructor that sets the value of a scalar
        /// </summary>
        /// <param name="name">The name of this matrix in a mat-file</param>
        /// <param name="value">The value of the scalar</param>
        public MatDoubleMatrix(String name, double value) : base(name)
        {
            this.mScalar = value;
            this.m1DVector = null;
            this.mKeyValueVector = null;
            this.mMatrix = null;
            this.mDataType = MatFileDataTypes.miDouble;
        }

        /// <summary>
        /// Constructor that takes a list of values to store in mat-file matrix
        /// </summary>
        /// <param name="name">The name of this matrix in a mat-file</param>
        /// <param name="values">A list of values to store inside of this matrix</param>
        /// <param name="rowArray">Indicates whether the data should be stored in a row-by-row or column-by-column manner</param>
        public MatDoubleMatrix(String name, IEnumerable<double> values, Boolean rowArray = false) : base(name)
        {
            this.mScalar = null;
            this.m1DVector = values;
            this.mKeyValueVector = null;
            this.mMatrix = null;
            // Setting rowArray makes the vector report 1 x N instead of N x 1; the bytes written
            // are the same either way.
            this.mTranpose = rowArray;
            this.mDataType = MatFileDataTypes.miDouble;
        }

        /// <summary>
        /// Constructor that sets the values of the matrix by specifying a list of key/value pairs
        /// </summary>
        /// <param name="name">The name of this matrix in a mat-file</param>
        /// <param name="values">A list of key / value pairs that make up the sequences</param>
        /// <param name="rowArray">Indicates whether the data should be stored in a row-by-row or column-by-column manner</param>
        public MatDoubleMatrix(String name, IEnumerable<KeyValuePair<double, double>> values, Boolean rowArray = false) : base(name)
        {
            this.mScalar = null;
            this.m1DVector = null;
            this.mKeyValueVector = values;
            this.mMatrix = null;
            // Setting rowArray makes the shape 2 x N and interleaves key, value per pair when
            // written; otherwise the shape is N x 2 with all keys followed by all values.
            this.mTranpose = rowArray;
            this.mDataType = MatFileDataTypes.miDouble;
        }

        /// <summary>
        /// Constructor that sets the value of the matrix using a two-dimensional double array
        /// </summary>
        /// <param name="name">The name of this matrix in a mat-file</param>
        /// <param name="values">A two-dimensional array of values</param>
        /// <param name="transpose">Indicates whether the data should be persisted with transposition</param>
        public MatDoubleMatrix(String name, double[,] values, Boolean transpose = false) : base(name)
        {
            this.mScalar = null;
            this.m1DVector = null;
            this.mKeyValueVector = null;
            this.mMatrix = values;
            this.mDataType = MatFileDataTypes.miDouble;
            // Setting transpose swaps the reported Rows and Columns and switches the write order
            // to row-major, so the file holds the transposed matrix.
            this.mTranpose = transpose;
        }

        /// <summary>
        /// Gets the number of rows that this matrix is composed from
        /// </summary>
        /// <returns>The number of rows</returns>
        private int GetRowCount()
        {
            if (this.mScalar.HasValue)
            {
                return 1;
            }
            else if (this.m1DVector != null)
            {
                if (this.mTranpose == true)
                {
                    return 1;
                }
                else
                    return this.m1DVector.Count();
            }
            else if (this.mKeyValueVector != null)
            {
                // With transposition the pairs become two rows, keys and values, with one column
                // per pair.
                if (this.mTranpose == true)
                {
                    // x-values and y-values
                    return 2;
                }
                else
                    return this.mKeyValueVector.Count();
            }
            else if (this.mMatrix != null)
            {
                if (this.mTranpose == true)
                {
                    return this.mMatrix.GetLength(1);
                }
                else
                    return this.mMatrix.GetLength(0);
            }
            else
                return 0;
        }

        /// <summary>
        /// Gets the number of cols that this matrix is composed from
        /// </summary>
        /// <returns>The number of columns</returns>
        private int GetColumnCount()
        {
            if (this.mScalar.HasValue)
            {
                return 1;
            }
            else if (this.m1DVector != null)
            {
                if (this.mTranpose == true)
                {
                    return this.m1DVector.Count();
                }
                else
                    return 1;
            }
            else if (this.mKeyValueVector != null)
            {
                if (this.mTranpose == true)
                {
                    return this.mKeyValueVector.Count();
                }
                else
                    return 2;
            }
            else if (this.mMatrix != null)
            {
                if (this.mTranpose == true)
                {
                    return this.mMatrix.GetLength(0);
                }
                else
                    return this.mMatrix.GetLength(1);
            }
            else
                return 0;
        }

        /// <summary>
        /// Writes the inner data of a matrix into the specified stream
        /// </summary>
        /// <param name="stream">The stream to write into</param>
        protected override void WriteData(Stream stream)
        {
            // Each branch writes an 8-byte tag (type, then byte count) before the raw doubles.
            // Padding is not needed because each double is already 8 bytes.
            if (this.mScalar.HasValue)
            {
                stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miDouble), 0, 4);
                stream.Write(BitConverter.GetBytes((UInt32)DATATYPE_BYTE_SIZE), 0, 4);
                stream.Write(BitConverter.GetBytes(this.mScalar.Value), 0, DATATYPE_BYTE_SIZE);
            }
            else if (this.m1DVector != null)
            {
                stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miDouble), 0, 4);
                // The byte count is cast to UInt32 without an overflow check, so a vector of more
                // than about 536 million elements would write a wrong size.
                stream.Write(BitConverter.GetBytes((UInt32)(DATATYPE_BYTE_SIZE * this.m1DVector.Count())), 0, 4);

                // Count() and ElementAt() are re-evaluated on every pass. A lazy enumerable is
                // re-enumerated each time, giving quadratic cost, and the values it yields could
                // change between passes.
                for (int i = 0; i < this.m1DVector.Count(); i++)
                {
                    stream.Write(BitConverter.GetBytes(this.m1DVector.ElementAt(i)), 0, DATATYPE_BYTE_SIZE);
                }
            }
            else if (this.mKeyValueVector != null)
            {
                stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miDouble), 0, 4);
                // Each pair holds two doubles. For example, 3 pairs make 3 * 2 * 8 = 48 bytes.
                stream.Write(BitConverter.GetBytes((UInt32)(DATATYPE_BYTE_SIZE * this.mKeyValueVector.Count() * 2)), 0, 4);

                // Interleaving key, value per pair is the column-major layout of a 2 x N matrix.
                // Writing keys first and then values is the column-major layout of an N x 2
                // matrix.
                if (this.mTranpose == true)
                {
                    for (int i = 0; i < this.mKeyValueVector.Count(); i++)
                    {
                        stream.Write(BitConverter.GetBytes(this.mKeyValueVector.ElementAt(i).Key), 0, DATATYPE_BYTE_SIZE);
                        stream.Write(BitConverter.GetBytes(this.mKeyValueVector.ElementAt(i).Value), 0, DATATYPE_BYTE_SIZE);
                    }
                }
                else
                {
                    for (int i = 0; i < this.mKeyValueVector.Count(); i++)
                    {
                        stream.Write(BitConverter.GetBytes(this.mKeyValueVector.ElementAt(i).Key), 0, DATATYPE_BYTE_SIZE);
                    }

                    for (int i = 0; i < this.mKeyValueVector.Count(); i++)
                    {
                        stream.Write(BitConverter.GetBytes(this.mKeyValueVector.ElementAt(i).Value), 0, DATATYPE_BYTE_SIZE);
                    }
                }
            }
            else if (this.mMatrix != null)
            {
                stream.Write(GetMatFileDataTypeBytes(MatFileDataTypes.miDouble), 0, 4);
                stream.Write(BitConverter.GetBytes((UInt32)(DATATYPE_BYTE_SIZE * this.mMatrix.Length)), 0, 4);

                // The file format stores data column-major, so writing row-major produces the
                // transpose. That matches the swapped Rows and Columns reported for a transposed
                // matrix.
                if (this.mTranpose == true)
                {
                    for (int i = 0; i < this.mMatrix.GetLength(0); i++)
                    {
                        for (int j = 0; j < this.mMatrix.GetLength(1); j++)
                        {
                            stream.Write(BitConverter.GetBytes(this.mMatrix[i, j]), 0, DATATYPE_BYTE_SIZE);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < this.mMatrix.GetLength(1); i++)
                    {
                        for (int j = 0; j < this.mMatrix.GetLength(0); j++)
                        {
                            stream.Write(BitConverter.GetBytes(this.mMatrix[j, i]), 0, DATATYPE_BYTE_SIZE);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the values stored inside of this matrix into a list of key-value pairs.
        /// </summary>
        /// <param name="scaleX">Use this parameter to scale the x-value</param>
        /// <param name="scaleY">Use this parameter to scale the y-value</param>
        /// <returns>Returns a list of key-value pairs created from the data in this matrix, otherwise null</returns>
        public IEnumerable<KeyValuePair<double, double>> ConvertToKeyValuePairArray(double scaleX = 1.0, double scaleY = 1.0)
        {
            // in case we store key/value pairs directly...
            if (this.mKeyValueVector != null)
            {
                // With unit scales the stored enumerable is returned itself rather than a copy.
                if (scaleX == 1.0 && scaleY == 1.0)
                {
                    return this.mKeyValueVector;
                }
                else
                {
                    KeyValuePair<double, double>[] pairs = new KeyValuePair<double, double>[this.mKeyValueVector.Count()];

                    for (int i = 0; i < pairs.Length; i++)
                    {
                        pairs[i] = new KeyValuePair<double, double>(this.mKeyValueVector.ElementAt(i).Key * scaleX, this.mKeyValueVector.ElementAt(i).Value * scaleY);
                    }

                    return pairs;
                }
            }
            // in case that we store a column/row based 1D array...
            else if (this.m1DVector != null)
            {
                // the index becomes the key and the stored value becomes the value
                return this.m1DVector.Select((x, i) => new KeyValuePair<double, double>((double)i * scaleX, x * scaleY));
            }
            // in case we have a rows x cols matrix
            else if (this.mMatrix != null)
            {
                // in case there are two rows inside of this matrix, these two rows
                // are representing the key/value pair
                if (this.Rows == 2)
                {
                    KeyValuePair<double, double>[] pairs = new KeyValuePair<double, double>[this.Columns];

                    for (int i = 0; i < this.Columns; i++)
                    {
                        pairs[i] = new KeyValuePair<double, double>(this[0, i] * scaleX, this[1, i] * scaleY);
                    }

                    return pairs;
                }
                // in case there are two columns in this array, these two columns
                // are representing the key/value pair
                else if (this.Columns == 2)
                {
                    KeyValuePair<double, double>[] pairs = new KeyValuePair<double, double>[this.Rows];

                    for (int i = 0; i < this.Rows; i++)
                    {
                        pairs[i] = new KeyValuePair<double, double>(this[i, 0] * scaleX, this[i, 1] * scaleY);
                    }

                    return pairs;
                }
            }

            // Null is also returned for a scalar, and for a matrix that has neither two rows nor
            // two columns.
            return null;
        }

        /// <summary>
        /// Gets a whole row from this matrix
        /// </summary>
        /// <param name="rowIndex">Zero-based index of the row to get</param>
        /// <returns>An IEnumerable of all columns in the specified row</returns>
        public IEnumerable<double> GetRow(int rowIndex)
        {
            // Each element goes through the indexer, so an out-of-range rowIndex throws
            // ArgumentOutOfRangeException on the first element, unless Columns is 0 and an empty
            // array is returned.
            double[] rows = new double[this.Columns];

            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = this[rowIndex, i];
            }

            return rows;
        }

        /// <summary>
        /// Gets a whole column from this matrix
        /// </summary>
        /// <param name="columnIndex">Zero-based index of the column to get</param>
        /// <returns>An IEnumerable of all rows in the specified column</returns>
        public IEnumerable<double> GetColumn(int columnIndex)
        {
            double[] cols = new double[this.Rows];

            for (int i = 0; i < cols.Length; i++)
            {
                cols[i] = this[i, columnIndex];
            }

            return cols;
        }

        /// <summary>
        /// Returns a string representation of this matrix
        /// </summary>
        /// <returns>A string that represents this matrix</returns>
        public override string ToString()
        {
            return string.Format("{0} double[{1}x{2}]", this.Name, this.Rows, this.Columns);
        }
    }
}
