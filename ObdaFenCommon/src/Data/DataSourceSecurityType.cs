namespace ObdaFen.Common.Data {
    /// <summary> 
    /// Specifies the security options of a data source.
    /// </summary>
    public enum DataSourceSecurityType {
        /// <summary>
        /// Implicit values 0, 1 and 2 follow declaration order; None is the default.
        /// </summary>
        None,
        Read,
        Write
    }
}
