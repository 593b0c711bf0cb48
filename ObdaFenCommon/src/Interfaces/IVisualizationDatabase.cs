using ObdaFen.Common.Enumerations;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Resolves visualizations by key and builds template file paths. GetDatabaseManagerFileName
    /// takes a template subdirectory; Root is not valid for it.
    /// </summary>
    public interface IVisualizationDatabase
    {
        /// <summary>
        /// Get the desired visualization.
        /// </summary>
        /// <param name="key">The desired visualization.</param>
        /// <returns>A reference to the visualization.</returns>
        IVisualization<double, double> GetReference(string key);

        /// <summary>
        /// Gets a file name for use when generating new templates.
        /// </summary>
        /// <param name="directory">The desired subdirectory.</param>
        /// <param name="name">The name of the file.</param>
        string GetDatabaseManagerFileName(MotoSimDatabaseManagementDirectories directory, string name);
    }
}
