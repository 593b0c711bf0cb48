/*
 * Reads an identification string from the device in one or two phases. A GetId command is sent
 * first, and if its reply says the text must be uploaded, an UploadData helper then fetches
 * IdentifierLength bytes in Upload chunks. The State field tells CommandFinished which reply it is
 * handling, and Identification is set just before SignalFinished(true). After a timeout the whole
 * sequence starts again from GetId.
 */
using System;
using System.Text;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class GetIdentification : XcpOperation
    {
        private enum State { Initialized, WaitForGetId, WaitForUpload, Finished }

        /// <summary>
        /// Chosen at construction and reused for every GetId sent, including the one sent again
        /// after a timeout.
        /// </summary>
        private readonly GetId.GetIdRequestIdType _requestType;
        private GetId _getId;
        private UploadData _uploadData;
        private State _currentState;

        public GetIdentification(GetId.GetIdRequestIdType requestType, Action<XcpOperation> finished)
            : base(finished) { _requestType = requestType; }

        public string Identification { get; private set; }

        protected override bool CanExecute { get { return _currentState == State.Initialized; } }

        protected override void BeginExecute() { SendGetId(); }

        private void SendGetId()
        {
            _getId = new GetId(_requestType, ApplicationProtocolConfiguration);
            _currentState = State.WaitForGetId;
            Send(_getId);
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                case State.WaitForGetId:
                    // When the reply carries the identifier inline it is taken as is; otherwise
                    // the reported length drives a follow-up upload.
                    if (_getId.RequiresUploadToFinish)
                        UploadId();
                    else
                    {
                        Identification = _getId.Identification;
                        SignalFinished(true);
                    }
                    break;
                case State.WaitForUpload:
                    // Each Upload reply goes to the helper, which appends its bytes and prepares
                    // the next Upload until the remaining length reaches zero.
                    _uploadData.CommandFinished(command);
                    if (_uploadData.Finished)
                    {
                        // The helper rewinds its stream to position 0 when done, so the whole
                        // string is read from the first byte as ASCII.
                        Identification = _uploadData.Data.ReadString(Encoding.ASCII);
                        SignalFinished(true);
                    }
                    else
                        Send(_uploadData.NextCommand);
                    break;
            }
        }

        private void UploadId()
        {
            // The state is set before sending so that the reply is routed to the upload branch.
            _currentState = State.WaitForUpload;
            _uploadData = new UploadData(_getId.IdentifierLength, ApplicationProtocolConfiguration);
            Send(_uploadData.NextCommand);
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        /// <summary>
        /// A new UploadData is built by UploadId on the rerun, so any bytes already uploaded are
        /// dropped.
        /// </summary>
        protected override void ContinueAfterTimeOut() { BeginExecute(); }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }
    }
}
