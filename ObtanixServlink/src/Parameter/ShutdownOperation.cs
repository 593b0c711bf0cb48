using System;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;
using Obtanix.Servlink.Request.Programming;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Provides that device I/O has been "locked."
    /// </summary>
    public class ShutdownOperation : IDisposable
    {
        /// <summary>
        /// Main constructor for ShutdownOperation instances.
        /// </summary>
        public ShutdownOperation(Action finishedDelegate, Action<string> failedDelegate, ISession session)
        {
            _shutdownFinished = finishedDelegate;
            _shutdownFailed = failedDelegate;
            session.Connection.Send(new Shutdown(ReplyReceived));
        }

        /// <summary>
        /// Required before destroying an operation instance.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Designated reply handler for the shutdown operation.
        /// </summary>
        private void ReplyReceived(Request.Request request)
        {
            // A device that does not support Shutdown counts as finished, so programming can go
            // ahead on devices with no I/O lock.
            if (!request.IsSupported)
            {
                _shutdownFinished();
            }
            else if (request.IsSecurityLockout)
            {
                _shutdownFailed("The current security level is not authorized to lock device I/O.");
            }
            else if (!request.DidSucceed)
            {
                _shutdownFailed("The attempt to lock device I/O failed.");
            }
            else
            {
                _shutdownFinished();
            }
            // Both callbacks are cleared after the first reply, so a later reply invokes nothing
            // and throws.
            _shutdownFinished = null;
            _shutdownFailed = null;
        }

        /// <summary>
        /// Called when device I/O has been disabled.
        /// </summary>
        private Action _shutdownFinished;

        /// <summary>
        /// Called to provide the reason for failure.
        /// </summary>
        private Action<string> _shutdownFailed;
    }
}
