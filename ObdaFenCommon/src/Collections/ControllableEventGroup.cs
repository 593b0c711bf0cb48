using System;
using System.Collections.Generic;
using System.Linq;
using ObdaFen.Common.Events;

namespace ObdaFen.Common.Collections
{
    /// <summary>
    /// A named group of event conditions combined by Any or All. When the combined state turns true
    /// RisingEdge is raised, when it turns false FallingEdge; EitherEdge follows both.
    /// </summary>
    public class ControllableEventGroup
    {
        public event EventHandler<ControllableEventArgs> RisingEdge;
        public event EventHandler<ControllableEventArgs> FallingEdge;
        public event EventHandler<ControllableEventArgs> EitherEdge;

        public string Name { get; set; }

        public ControllableEventLogicalGroupCondition LogicalCondition { get; set; }

        public ControllableEventAction RisingEdgeAction { get; set; }

        public ControllableEventAction FallingEdgeAction { get; set; }

        public ControllableEventAction EitherEdgeAction { get; set; }

        public bool IsActive { get; private set; }

        public ControllableEventGroup(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Combines the states of the group's conditions and raises the edge events on a change.
        /// </summary>
        public void Update(IEnumerable<bool> conditionStates)
        {
            var states = conditionStates.ToArray();
            var active = states.Length > 0 && (LogicalCondition == ControllableEventLogicalGroupCondition.All ? states.All(s => s) : states.Any(s => s));
            if (active == IsActive)
                return;

            IsActive = active;
            if (active)
                RisingEdge?.Invoke(this, new ControllableEventArgs(RisingEdgeAction));
            else
                FallingEdge?.Invoke(this, new ControllableEventArgs(FallingEdgeAction));
            EitherEdge?.Invoke(this, new ControllableEventArgs(EitherEdgeAction));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
