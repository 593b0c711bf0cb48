namespace ObdaFen.Common.Enumerations
{
    /// <summary>
    /// Number of array dimensions a data source holds; pairs with DataSourceMatrixType for the
    /// shape within those dimensions.
    /// </summary>
    public enum DataSourceDimensionType
    {
        /// <summary>
        /// Scalar, vector data, ect.
        /// </summary>
        OneDimensional,

        /// <summary>
        /// Matrix data.
        /// </summary>
        TwoDimensional,

        /// <summary>
        /// Three dimensional array / Array of matrices.
        /// </summary>
        ThreeDimensional,
    }
}
