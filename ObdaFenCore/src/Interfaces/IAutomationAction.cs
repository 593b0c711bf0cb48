/*
 * Internal contract for one automation step: it reports its kind and state, holds a settable
 * failure policy, says whether it can hold sub-actions, and runs through Execute, which returns a
 * bool.
 */
using System;
using ObdaFen.Core.Automated;

namespace ObdaFen.Core.Interfaces
{
    internal interface IAutomationAction : IAutomationObject
    {
        AutomationAction Action { get; }
        AutomationActionState State { get; }
        AutomationFailedAction FailedAction { get; set; }
        bool SupportsSubActions { get; }

        bool Execute();
    }
}
