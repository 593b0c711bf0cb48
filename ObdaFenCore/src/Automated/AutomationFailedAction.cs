/*
 * Says what follows a failed automation action: nothing set, continue, or stop.
 */
namespace ObdaFen.Core.Automated
{
    public enum AutomationFailedAction
    {
        None = 0,
        Continue = 1,
        Stop = 2,
    }
}
