using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;

namespace Obtanix.Firmware
{
    /// <summary>
    /// The IUpdateLoader defines the interface used to drive the loading of an update into a device.
    /// </summary>
    public interface IUpdateLoader : IDisposable
    {
        /// <summary>
        /// Signals whether the update loader has started loading a firmware yet.
        /// </summary>
        bool StartedLoading { get; }
        bool ApplicationIsRunning { get; }

        /// <summary>
        /// Starts loading the update; the given callbacks report the progress and the outcome.
        /// </summary>
        void StartLoading(Action loadFinished, Action<string> loadFailed, Action<string> loadingStateChange,
            Action<IProgrammingSecurityLoginOperationFactory> requestSecurityLogIn, Action<long> firmwareWrite, Action clearCachedDeviceNetworkId);

        /// <summary>
        /// Called by the client side after the user provides the requested log in information.
        /// </summary>
        void ContinueLoadAfterSecurityLogin();

        /// <summary>
        /// Ends the load as failed with a message to show to the user.
        /// </summary>
        void SignalFailed(string failure);
    }
}
