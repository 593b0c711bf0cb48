/*
 * Sends a key to the device in one or more Unlock commands, each carrying the next slice of the
 * key that fits in a request beside the Unlock header. _keyPosition tracks how much has been sent,
 * and once every byte is out the operation succeeds. ResourceUnlocked then checks the protection
 * flags reported in the last Unlock reply. A timeout restarts from the first slice.
 */
using System;
using System.Linq;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class UnlockResource : XcpOperation
    {
        private enum State { Initialized, WaitForUnlock, Finished, Aborted }
        private readonly byte[] _key;
        private int _keyPosition;
        private Unlock _unlock;
        private State _currentState;

        public UnlockResource(byte[] key, Action<XcpOperation> finished)
            : base(finished) { _key = key; }

        public bool ResourceUnlocked(CurrentResourceProtection resource) 
        { 
            // Reads only the last Unlock reply, so it needs at least one Unlock to have been sent;
            // before that _unlock is null.
            return !_unlock.CurrentResourceProtection.HasFlag(resource);
        }

        public override void Abort()
        {
            _currentState = State.Aborted;
            base.Abort();
        }

        protected override bool CanExecute { get { return _currentState == State.Initialized; } }

        protected override void BeginExecute()
        {
            // Reset here so that a restart after a timeout sends the key again from its first
            // byte.
            _keyPosition = 0;
            _currentState = State.WaitForUnlock;
            SendNextUnlock();
        }

        private void SendNextUnlock()
        {
            // Taken before GetSubKey advances the position, so each Unlock is told how many key
            // bytes remain including this slice. Example: a 10-byte key gives 10 on the first
            // command and 4 on the second once 6 bytes have been sent.
            var byteCount = _key.Length - _keyPosition;
            _unlock = new Unlock(GetSubKey(), byteCount, ApplicationProtocolConfiguration);
            Send(_unlock);
        }

        private byte[] GetSubKey()
        {
            // Example: a limit of 8, a header of 2 and a 10-byte key at position 0 give min(10, 6)
            // = 6 bytes, then min(4, 6) = 4.
            var numBytes = Math.Min(_key.Length - _keyPosition, RequestByteCountLimit - Unlock.MessageStartSize);
            var subKey = new byte[numBytes];
            Array.Copy(_key, _keyPosition, subKey, 0, numBytes);
            _keyPosition += numBytes;
            return subKey;
        }

        protected override void CommandFinished(Command.Command command)
        {
            VerifyCurrentStateIs(State.WaitForUnlock);
            // Finishes only after the reply to the slice that ends the key.
            if (_keyPosition < _key.Length)
                SendNextUnlock();
            else
                SignalFinished(true);
        }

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
