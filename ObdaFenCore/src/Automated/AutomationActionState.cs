/*
 * States an automation action can report: pending, executing, complete or failed.
 */
namespace ObdaFen.Core.Automated
{
    public enum AutomationActionState
    {
        Pending = 0,
        Executing = 1,
        Complete = 2,
        Failed = 3
    }
}
