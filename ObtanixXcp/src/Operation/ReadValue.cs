/*
 * Reads one value of a described type from a device address. If ShortUpload can carry the
 * descriptor's byte count within the request limit, one ShortUpload fetches it. Otherwise SetMta
 * sets the address and an UploadData helper fetches the bytes in successive Upload commands.
 * Either way the resulting stream goes to SetValue, which subclasses override to decode
 * differently, and the operation then finishes with success. A timeout restarts from the first
 * command.
 */
using System;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class ReadValue : XcpOperation
    {
        private enum State { Initialized, WaitForSetMta, WaitForShortUpload, WaitForUploadData, Finished }

        private readonly uint _address;
        private readonly IDataTypeDescriptor _dataTypeDescriptor;
        private ShortUpload _shortUpload;
        private SetMta _setMta;
        private UploadData _uploadData;
        private State _currentState;

        public ReadValue(uint address, IDataTypeDescriptor dataTypeDescriptor, Action<XcpOperation> finished) 
            : base(finished)
        {
            _address = address;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        public TextValue Value { get; protected set; }

        protected override bool CanExecute { get { return _currentState == State.Initialized; } }

        protected override void BeginExecute() { SendFirstCommand(); }

        private void SendFirstCommand()
        {
            // The choice depends on both the value size and the negotiated per-request byte limit,
            // so the same value may take either path on different connections.
            if (ShortUpload.SupportsDataSize(_dataTypeDescriptor.ByteCount, RequestByteCountLimit))
            {
                _shortUpload = new ShortUpload(_address, (uint) _dataTypeDescriptor.ByteCount, 
                    ApplicationProtocolConfiguration);
                _currentState = State.WaitForShortUpload;
                Send(_shortUpload);
            }
            else
                SendSetMta();
        }

        private void SendSetMta()
        {
            _setMta = new SetMta(_address, ApplicationProtocolConfiguration);
            _currentState = State.WaitForSetMta;
            Send(_setMta);
        }

        protected override void CommandFinished(Command.Command command)
        {
            switch (_currentState)
            {
                // ShortUpload carries the address itself, so its reply data is the value and no
                // more commands are needed.
                case State.WaitForShortUpload:
                    SetValue(_shortUpload.Data);
                    SignalFinished(true);
                    break;
                // SetMta's reply carries no value. In XCP, later Upload commands read from the
                // address that SET_MTA set, here _address.
                case State.WaitForSetMta:
                    // A new helper is made on each pass, so a restart after a timeout counts the
                    // bytes from the start again.
                    _uploadData = new UploadData((uint) _dataTypeDescriptor.ByteCount, ApplicationProtocolConfiguration);
                    _currentState = State.WaitForUploadData;
                    Send(_uploadData.NextCommand);
                    break;
                case State.WaitForUploadData:
                    _uploadData.CommandFinished(command);
                    if (_uploadData.Finished)
                    {
                        SetValue(_uploadData.Data);
                        SignalFinished(true);
                    }
                    else
                        Send(_uploadData.NextCommand);
                    break;
            }
        }

        /// <summary>
        /// Virtual so that ReadArray can decode several elements from the same stream instead of
        /// one.
        /// </summary>
        protected virtual void SetValue(DataStream stream) { Value = _dataTypeDescriptor.ReadValueFromStream(stream); }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        protected override void ContinueAfterTimeOut() { BeginExecute(); }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }
    }
}
