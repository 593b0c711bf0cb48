namespace ObdaFen.Common.Data
{
    /// <summary>
    /// The access level a read or a write of a data source requires.
    /// </summary>
    public class DataSourceSecurity
    {
        public static readonly DataSourceSecurity None = new DataSourceSecurity(DataSourceSecurityType.None, 0);

        public DataSourceSecurityType Type { get; private set; }

        public int Level { get; private set; }

        public DataSourceSecurity(DataSourceSecurityType type, int level)
        {
            Type = type;
            Level = level;
        }
    }
}
