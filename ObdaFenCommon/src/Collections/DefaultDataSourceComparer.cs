/*
 * Orders data sources by ShortName using culture-sensitive string comparison; a null first
 * argument compares equal to anything.
 */
namespace ObdaFen.Common.Collections
{
    using System;
    using System.Collections.Generic;

    using Interfaces;

    public class DefaultDataSourceComparer : System.Collections.Generic.IComparer<IDataSource>
    {
        public Int32 Compare(IDataSource x, IDataSource y)
        {
            return x?.ShortName.CompareTo(y?.ShortName) ?? 0;
        }
    }
}
