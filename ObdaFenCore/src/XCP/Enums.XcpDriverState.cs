using System;
using System.Linq;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Enum containing possible states for the Xcp general driver.
    /// </summary>
    public enum XCPDriverState
    {
        /// <summary>
        /// Device is disconnected from the driver
        /// </summary>
        DISCONNECTED,

        /// <summary>
        /// Device is transition to connected state.
        /// </summary>
        CONNECTING,

        /// <summary>
        /// Device is connected
        /// </summary>
        CONNECTED,

        /// <summary>
        /// While connecting, a timeout occurred waiting for response. (resources locked?)
        /// </summary>
        CONNECTION_TIMEDOUT,

        /// <summary>
        /// Device is disconnecting from driver.
        /// </summary>
        DISCONNECTING,

        /// <summary>
        /// A timeout occurred while disconnecting.
        /// </summary>
        DISCONNECTION_TIMEDOUT
    }
}
