namespace ObdaFen.Common.Enumerations
{
    /// <summary>
    /// Subdirectories managed by the template database; each value other than Root names a folder
    /// of one template kind.
    /// </summary>
    public enum MotoSimDatabaseManagementDirectories
    {
        /// <summary>
        /// The root directory.
        /// Not to be used as an argument for 'GetDatabaseManagerFileName(dir, name)'.
        /// </summary>
        Root,

        /// <summary>
        /// A directory that stores simulation templates.
        /// </summary>
        SimulationTemplate,

        /// <summary>
        /// A directory that stores XCP log templates.
        /// </summary>
        XCPLogTemplate,

        /// <summary>
        /// A directory that stores J1939 on CAN log templates.
        /// </summary>
        J1939OnCANLogTemplate,

        /// <summary>
        /// A directory that stores heat map templates.
        /// </summary>
        HeatMap2DTemplate,

        /// <summary>
        /// A directory that stores fifo chart templates.
        /// </summary>
        FifoChartTemplate,

        /// <summary>
        /// A directory that stores xy chart templates.
        /// </summary>
        XyChartTemplate,

        /// <summary>
        /// A directory that stores analyis item templates.
        /// </summary>
        AnalysisItemTemplate,
    }
}
