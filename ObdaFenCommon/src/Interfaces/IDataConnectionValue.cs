using System;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Represents a value from any connection source.
    /// </summary>
    public interface IDataConnectionValue
    {
        /// <summary>
        /// The data source this value represents.
        /// </summary>
        IDataSource DataSource { get; set; }

        /// <summary>
        /// The value obtained from the connected data source.
        /// </summary>
        IConvertible Value { get; set; }
    }
}
