namespace ObdaFen.Common.Enumerations
{
    /// <summary>
    /// Shape of a data source's value, from a single scalar through vectors to a 2D matrix and an
    /// array of matrices.
    /// </summary>
    public enum DataSourceMatrixType
    {
        /// <summary>
        /// A single, non-directional quantity.
        /// </summary>
        Scalar,

        /// <summary>
        /// Vertical (looking onscreen) row-based vector.
        /// </summary>
        RowVector,

        /// <summary>
        /// Horizontal (looking onscreen) column-based vector.
        /// </summary>
        ColumnVector,

        /// <summary>
        /// Inline array of two-dimensional data.
        /// </summary>
        Matrix,

        /// <summary>
        /// Array of matrices.
        /// </summary>
        Matrix3D
    }
}
