using System;
using Obtanix.DataAccess;
using Obtanix.Servlink.Request;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// Provides that device memory values have been saved.
    /// </summary>
    public class SaveValuesOperation : IDisposable
    {
        /// <summary>
        /// Main constructor for SaveValuesOperation instnances.
        /// </summary>
        public SaveValuesOperation(Action saveFinishedDelegate, Action<string> saveFailedDelegate, ISession session)
        {
            _saveFinishedDelegate = saveFinishedDelegate;
            _saveFailedDelegate = saveFailedDelegate;
            _session = session;
            // Both disposal and reconnect count as a lost connection, because either drops the
            // pending reply.
            _session.Disposed += ConnectionLost;
            _session.Reconnecting += ConnectionLost;
            // The save can take longer than a normal reply; the old setting is restored on reply,
            // on connection loss and on Dispose.
            _originalAllowSlowReplies = _session.Connection.AllowSlowReplies;
            _session.Connection.AllowSlowReplies = true;
            _session.Connection.Send(new SaveValues(SaveValuesReply));
        }

        /// <summary>
        /// Required before destroying an operation instance.
        /// </summary>
        /// <remarks>Do not allow SaveValuesReply to be invoked after this point.</remarks>
        public void Dispose()
        {
            // The delegates are cleared first so a late reply or connection event after Dispose
            // invokes nothing.
            _saveFinishedDelegate = null;
            _saveFailedDelegate = null;
            // Without a connection, the flag and the event handlers are left as they are.
            if (_session.Connection != null)
            {
                _session.Connection.AllowSlowReplies = _originalAllowSlowReplies;
                _session.Disposed -= ConnectionLost;
                _session.Reconnecting -= ConnectionLost;
            }
        }

        /// <summary>
        /// Designated reply handler for the save values operation.
        /// </summary>
        private void SaveValuesReply(Request.Request request)
        {
            _session.Connection.AllowSlowReplies = _originalAllowSlowReplies;
            // An unsupported SaveValues counts as success; only a supported request that failed
            // reports failure.
            if (request.IsSupported && !request.DidSucceed)
            {
                _saveFailedDelegate?.Invoke("SaveValuesRequest failed.");
            }
            else
            {
                _saveFinishedDelegate?.Invoke();
            }
        }

        /// <summary>
        /// Called if the session is destroyed before the save operation completes.
        /// </summary>
        private void ConnectionLost(Obtanix.DataAccess.ISession session)
        {
            if (_session.Connection != null)
            {
                _session.Connection.AllowSlowReplies = _originalAllowSlowReplies;
            }
            // The failure callback may still fire after a normal reply, because the handlers stay
            // attached until Dispose.
            _saveFailedDelegate?.Invoke("Connection with the device was lost.  The device settings were partially saved and may need to be resaved.");
        }

        /// <summary>
        /// Called when the save has finished.
        /// </summary>
        private Action _saveFinishedDelegate;

        /// <summary>
        /// Called if the save has failed.
        /// </summary>
        private Action<string> _saveFailedDelegate;

        /// <summary>
        /// Session the save values request is sent on.
        /// </summary>
        private ISession _session;

        /// <summary>
        /// The original setting of _session.Connection.AllowSlowReplies.
        /// </summary>
        private readonly bool _originalAllowSlowReplies;
    }
}
