/*
 * States of an automation unit test, which adds Cancelled to the states single actions have.
 */
namespace ObdaFen.Core.Automated
{
    public enum AutomationUnitTestState
    {
        NotStarted = 0,
        Executing = 1,
        Complete = 2,
        Failed = 3,
        Cancelled = 4
    }
}
