/*
 * Opens an XCP connection by sending a connect request over a transport channel and, on success,
 * wrapping the result in a Connection handed to the caller's callback. Each attempt uses its own
 * reader and connect operation, which are disposed when the attempt ends. A failed attempt,
 * including one ended by a communication failure, sends a new connect request. Abort clears the
 * callback and tears down the current attempt.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Obtanix.Sid;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    sealed class ConnectionBuilder
    {
        readonly ISynchronizeInvoke _synchronizingObject;
        readonly ITransportChannel _transportChannel;
        /// <summary>
        /// The expected reply is handed to every connect operation, and the raw reply is given to
        /// the callback on success.
        /// </summary>
        readonly byte[] _expectedConnectReply;
        Action<Connection, byte[]> _connectionEstablished;
        Reader _reader;
        ConnectOperation _connectOperation;

        public ConnectionBuilder(ITransportChannel transportChannel, byte[] expectedConnectReply, ISynchronizeInvoke synchronizingObject)
        {
            _transportChannel = transportChannel;
            _expectedConnectReply = expectedConnectReply;
            _synchronizingObject = synchronizingObject;
        }

        public void Dispose()
        {
            Abort();
        }

        public void CreateConnection(Action<Connection, byte[]> finished)
        {
            // Any earlier attempt is torn down first, so only the latest callback can be invoked.
            Abort();
            _connectionEstablished = finished;
            SendConnectRequest();
        }

        void Abort()
        {
            _connectionEstablished = null;
            if (_connectOperation != null)
                _connectOperation.Abort();
            DisposeConnectOperation();
            DisposeReader();
        }

        void DisposeConnectOperation()
        {
            if (_connectOperation == null)
                return;
            _connectOperation.Dispose();
            _connectOperation = null;
        }

        void DisposeReader()
        {
            if (_reader == null)
                return;
            _reader.Dispose();
            _reader = null;
        }

        void SendConnectRequest()
        {
            _connectOperation = new ConnectOperation(_expectedConnectReply, ConnectFinished);

            _connectOperation.CommunicationFailed += CommunicationFailed;

            // The connect exchange reads with little-endian set to false; the byte order from the
            // reply is then used by the Connection that is built.
            _reader = new Reader(null, _transportChannel, false, _synchronizingObject);
            // Clears whatever the channel holds before the new request is sent.
            _transportChannel.Clear();
            _connectOperation.Execute(_transportChannel, _reader, new XcpApplicationProtocolConfiguration(), 0, null, _synchronizingObject);
        }

        void ConnectFinished(XcpOperation operation)
        {
            // The temporary reader is disposed before the Connection creates its own reader on the
            // same channel.
            DisposeReader();
            _connectOperation.CommunicationFailed -= this.CommunicationFailed;
            if (!_connectOperation.DidSucceed)
            {
                // A failed attempt immediately sends another connect request; repeats stop only on
                // success, Abort, or an exception while sending.
                TrySendConnectRequest();
            }
            else
            {
                _connectionEstablished(new Connection(_transportChannel, _connectOperation, _synchronizingObject),
                                       _connectOperation.ConnectReply);
                // Disposed only after the callback, because the Connection constructor reads the
                // negotiated settings from this operation.
                DisposeConnectOperation();
            }
        }

        void TrySendConnectRequest()
        {
            try
            {
                SendConnectRequest();
            }
            catch(Exception ex)
            {
                // An exception while resending is only traced, which ends the repeats until
                // CreateConnection is called again.
                Trace.WriteLine(String.Format("Failed to send Connect request {0}", ex), "Xcp");
            }
        }

        void CommunicationFailed()
        {
            // A communication failure finishes the attempt like any other completion, so it leads
            // to a new request.
            ConnectFinished(_connectOperation);
        }
    }
}
