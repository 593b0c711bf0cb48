/*
 * Watches a CAN channel for CANopen heartbeat frames and turns each node that reports itself
 * operational into a new session. BuildSessions stores the channel, the protocol properties and
 * three callbacks, then subscribes MessageReceived. AbortBuildingSessions and Dispose undo that
 * subscription and drop the callbacks. Frames are filtered and decoded on the receiving thread,
 * but the decision to create a session is marshalled through the synchronizing object, so the
 * callbacks run there and first check that the factory is still active. Update groups are created
 * from the priority and callback alone.
 */
using System;
using System.ComponentModel;
using Obtanix.Can;
using Obtanix.Can.Sockets;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using ISignal = Obtanix.DataAccess.ISignal;

namespace Obtanix.CanOpen
{
    public class ApplicationProtocolFactory : ICanApplicationProtocolFactory
    {
        /// <summary>
        /// Null when no build is running; both the frame subscription and the marshalled heartbeat
        /// check depend on it to tell whether a build is active.
        /// </summary>
        private ICanChannel _canChannel;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private bool _interfaceDescriptoinRequired;
        private Action<Exception> _connectFailed;
        private Action<ISession> _sessionCreated;
        private ContainsSessionDelegate _containsSession;
        /// <summary>
        /// Set by Dispose; queued heartbeat callbacks check it because they can run after disposal.
        /// </summary>
        private bool _isDisposed;
        private readonly ParameterBuilder _parameterBuilder = new ParameterBuilder();

        public ApplicationProtocolFactory(ISynchronizeInvoke synchronizingObject)
        {
            _synchronizingObject = synchronizingObject;
        }

        public void Dispose()
        {
            _isDisposed = true;
            AbortBuildingSessions();
        }

        private CanOpenProtocolProperties _protocolProperties;
        /// <summary>
        /// The cast throws InvalidCastException for any other properties type, so IsCompatible is
        /// the check to make first. Subscribing comes last, so no frame is handled before the
        /// callbacks are stored.
        /// </summary>
        public void BuildSessions(ICanChannel channel, IProtocolProperties protocolProperties, bool interfaceDescriptoinRequired, Action<Exception> connectFailed, Action<ISession> sessionCreated, ContainsSessionDelegate containsSession)
        {
            _canChannel = channel;
            _protocolProperties = (CanOpenProtocolProperties)protocolProperties;
            _interfaceDescriptoinRequired = interfaceDescriptoinRequired;
            _connectFailed = connectFailed;
            _sessionCreated = sessionCreated;
            _containsSession = containsSession;
            _canChannel.MessageReceived += MessageReceived;
        }

        /// <summary>
        /// Unsubscribes before clearing the channel so no further frames arrive; with no channel
        /// set it only clears the callbacks.
        /// </summary>
        public void AbortBuildingSessions()
        {
            if (_canChannel != null)
            {
                _canChannel.MessageReceived -= MessageReceived;
                _canChannel = null;
            }
            _connectFailed = null;
            _sessionCreated = null;
            _containsSession = null;
        }

        public IParameterBuilder ParameterBuilder { get { return _parameterBuilder; } }

        public bool IsCompatible(IProtocolProperties protocolProperties)
        {
            return protocolProperties is CanOpenProtocolProperties;
        }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate, SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject)
        {
            return NullSaveValuesOperation.CreateSaveValuesOperation(paramDocument, groupIds, saveFinishedDelegate, saveFailedDelegate, session, synchronizeObject);
        }

        public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated)
        {
            return new UpdateGroup(priority, updated);
        }
        #region  Client Heartbeat / Server Watchdog Timeout (8.2.8.3.18 of CanOpen (CiA 301) v4.2.0)

        /// <summary>
        /// Mask 0xF80 compares the identifier's top bits, so the three calls admit 0x700–0x77F
        /// (heartbeats), 0x600–0x67F (SDO requests) and 0x580–0x5FF (SDO replies).
        /// </summary>
        public void ConfigureMessageFilter(ICanChannel canChannel)
        {
            canChannel.ReceiveFilterAllow(0x700, 0xF80, false);
            canChannel.ReceiveFilterAllow(0x600, 0xF80, false);
            canChannel.ReceiveFilterAllow(0x580, 0xF80, false);
        }

        private void MessageReceived(ICanChannel channel, ReceivedFrameInfo canFrameInfo)
        {
            ReceiveHeartbeat(canFrameInfo);
        }

        /// <summary>
        /// CANopen heartbeat state values; any other first data byte marks the frame as malformed.
        /// </summary>
        private enum NodeStatus : byte
        {
            Bootup = 0x00,
            Stopped = 0x04,
            Operational = 0x05,
            PreOperational = 0x7F,
        }

        /// <summary>
        /// Identifiers 0x701–0x77F map to node IDs 1–127, and everything else, including 0x700, is
        /// skipped silently. Example: 0x705 gives 0x705 − 0x701 + 1 = 5.
        /// </summary>
        private void ReceiveHeartbeat(ReceivedFrameInfo canFrameInfo)
        {
            if (canFrameInfo.Identifier.Value < 0x701 || canFrameInfo.Identifier.Value > 0x77F)
            {
                return;
            }
            // A zero-length frame is rejected before indexing, and Enum.IsDefined accepts the raw
            // byte because NodeStatus has byte as its underlying type.
            if (canFrameInfo.Data.Length < 1 || !Enum.IsDefined(typeof(NodeStatus), canFrameInfo.Data[0]))
            {
                Trace.WriteLine("Ignoring malformed Heartbeat/NMT error control message");
                return;
            }

            var nodeId = canFrameInfo.Identifier.Value - 0x701 + 1;
            HeartbeatReceived(nodeId, (NodeStatus)canFrameInfo.Data[0]);
        }

        /// <summary>
        /// The work runs later on the synchronizing object's thread, so the factory may have been
        /// disposed or aborted in the meantime; the first check returns in that case.
        /// </summary>
        private void HeartbeatReceived(uint nodeId, NodeStatus status)
        {
            _synchronizingObject.BeginInvoke((Action)(() =>
            {
                if (_isDisposed || _canChannel == null)
                {
                    return;
                }
                // Only Operational creates a session; boot-up, stopped and pre-operational
                // heartbeats are ignored. A node already known under its decimal ID string (node 5
                // → "5") is not created again.
                switch (status)
                {
                    case NodeStatus.Operational:
                        if (_containsSession(nodeId.ToString()))
                        {
                            return;
                        }
                        _sessionCreated(new Session(nodeId, _canChannel, _interfaceDescriptoinRequired, _synchronizingObject, _protocolProperties.Timeout));
                        return;
                }
            }), null);
        }

        #endregion

        /// <summary>
        /// Falls back to the default type name until BuildSessions has supplied properties.
        /// </summary>
        public override string ToString()
        {
            return _protocolProperties == null ? base.ToString() : _protocolProperties.ToString();
        }
    }
}
