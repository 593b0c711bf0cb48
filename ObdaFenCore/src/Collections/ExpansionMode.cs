/*
 * Growth choices for a collection: none, constant steps or geometric growth.
 */
namespace ObdaFen.Core.Collections
{
    public enum ExpansionMode
    {
        None = 0,
        Constant = 1,
        Geometric = 2
    }
}
