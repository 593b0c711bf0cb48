namespace ObdaFen.Common.Collections {
    /// <summary>
    /// An enumeration containing options of how a cheeck like equals occurs.
    /// </summary>
    public enum ControllableEventCondition {
        /// <summary>
        /// Members take implicit values 0 to 5 in declaration order, so inserting one shifts the
        /// values of those after it.
        /// </summary>
        EqualTo,
        NotEqualTo,
        GreaterThan,
        LessThan,
        GreaterThanOrEqualTo,
        LessThanOrEqualTo
    }

    /// <summary>
    /// An enumeration containing options at which logical significance
    /// multiple controllable events should follow when combined as a group.
    /// </summary>
    public enum ControllableEventLogicalGroupCondition {
        /// <summary>
        /// Any group event condition is considered met.
        /// </summary>
        Any,

        /// <summary>
        /// All group event condititions must be met.
        /// </summary>
        All
    }
}
