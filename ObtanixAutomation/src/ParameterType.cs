/*
 * Internal enum naming three parameter kinds: Value, Array and LookUpTable.
 */
namespace Obtanix.Automation
{
    internal enum ParameterType
    {
        Value,
        Array,
        LookUpTable
    }
}
