/*
 * Orders folders by Name using culture-sensitive string comparison; a null first argument compares
 * equal to anything.
 */
namespace ObdaFen.Common.Collections
{
    using System;
    using System.Collections.Generic;

    using Interfaces;

    public class DefaultDataSourceFolderComparer : System.Collections.Generic.IComparer<IDataSourceFolder>
    {
        public Int32 Compare(IDataSourceFolder x, IDataSourceFolder y)
        {
            return x?.Name.CompareTo(y?.Name) ?? 0;
        }
    }
}
