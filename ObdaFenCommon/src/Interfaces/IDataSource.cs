using ObdaFen.Common.Data;
using ObdaFen.Common.Enumerations;

namespace ObdaFen.Common.Interfaces
{
    public interface IDataSource
    {
        /// <summary>
        /// The folder this source belongs to, contains info about the source
        /// of this data, owner, description, etc.
        /// </summary>
        IDataSourceFolder Folder { get; set; }

        /// <summary>
        /// The name of this particular data object in the source.
        ///
        /// Ex.)
        /// For the connectiondata.engine.temperature data object, the short name
        /// would read just "temperature".
        /// </summary>
        string ShortName { get; }

        /// <summary>
        /// The source and name of this data object.
        ///
        /// Ex.)
        /// For the connectiondata.engine.temperature data object, the full name
        /// would read "engine.temperature".
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// The fully qualified path and source and name of this data object.
        ///
        /// Ex.)
        /// For the connectiondata.engine.temperature data object, the fully qualified
        /// path would read "wigis.connectiondata.engine.temperature."
        /// </summary>
        string QualifiedName { get; }

        /// <summary>
        /// Whether or not this data source can be written to.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// The type of value this data source stores.
        /// </summary>
        DataSourceDataType DataType { get; }

        /// <summary>
        /// Value range limits for this source, stored as DataSourceValue.
        /// </summary>
        DataSourceValue Minimum { get; }

        DataSourceValue Maximum { get; }

        /// <summary>
        /// Shape of the stored value; see DataSourceDimensionType and DataSourceMatrixType.
        /// </summary>
        DataSourceDimensions Dimensions { get; }

        /// <summary>
        /// Separate addresses used when offline and when connected.
        /// </summary>
        DataSourceAddress OfflineAddress { get; }

        DataSourceAddress OnlineAddress { get; }

        /// <summary>
        /// Access requirements for reading and writing this source, set independently.
        /// </summary>
        DataSourceSecurity ReadSecurity { get; }

        DataSourceSecurity WriteSecurity { get; }

        /// <summary>
        /// Units and description text shown for this source.
        /// </summary>
        string Units { get; }

        string Description { get; }

        /// <summary>
        /// A quantitative output expression describing the output of this data source. This
        /// is typically used to convert RAW bytes into a real-world value.
        /// </summary>
        IDataSourceExpression Expression { get; }
    }
}
