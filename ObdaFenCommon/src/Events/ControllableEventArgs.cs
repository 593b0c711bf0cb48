using System;

namespace ObdaFen.Common.Events
{
    /// <summary>
    /// Carries the action an event group asks its controllable items to take.
    /// </summary>
    public class ControllableEventArgs : EventArgs
    {
        public ControllableEventAction Action { get; private set; }

        public ControllableEventArgs(ControllableEventAction action)
        {
            Action = action;
        }
    }
}
