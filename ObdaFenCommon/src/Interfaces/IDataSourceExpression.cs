namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Scaling read from a storage reference, applying a gain, an offset and an optional exponent.
    /// Check HasReference before relying on Reference.
    /// </summary>
    public interface IDataSourceExpression
    {
        bool HasReference { get; }

        /// <summary>
        /// Returns the whole of the A-NABLE reference.
        /// </summary>
        string Reference { get; }

        /// <summary>
        /// Returns the exponent value that the Expression A-NABLE storage
        /// reference specifies.
        /// </summary>
        double? Exponent { get; }

        /// <summary>
        /// Returns the gain value that the Expression A-NABLE storage
        /// reference specifies.
        /// </summary>
        double Gain { get; }

        /// <summary>
        /// Returns the offset value that the Expression A-NABLE storage
        /// reference specifies.
        /// </summary>
        double Offset { get; }
    }
}
