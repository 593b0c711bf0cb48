/*
 * Names the kinds of step an automation sequence can run, with None as the zero default.
 */
namespace ObdaFen.Core.Automated
{
    public enum AutomationAction
    {
        None = 0,
        Wait = 1,
        XcpGet = 2,
        XcpSet = 3,
        ForIterator = 4
    }
}
