namespace ObdaFen.Common.Events
{
    /// <summary>
    /// Defines different actions that may be taken on an event controlable item.
    /// </summary>
    public enum ControllableEventAction
    {
        /// <summary>
        /// No action.
        /// </summary>
        None,

        /// <summary>
        /// Reset the underlying values of the controllable item.
        /// </summary>
        Reset,

        /// <summary>
        /// Start normal operation.
        /// </summary>
        Start,

        /// <summary>
        /// Stop normal operation.
        /// </summary>
        Stop,

        /// <summary>
        /// Turn view only mode on. In this mode data is still acquired.
        /// </summary>
        ViewOnly,

        /// <summary>
        /// Turn view only mode off.
        /// </summary>
        NotViewOnly,

        Trigger,
        LogPostBufferEnable,
        LogPostBufferDisable,
        ViewDataEnable,
        ViewOnlyDisable,
    }
}
