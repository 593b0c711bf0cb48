/*
 * Collects a seed for one resource. It first sends GetSeed in FirstPart mode, then sends more
 * GetSeed commands in RemainingPart mode while the device reports more seed bytes than one reply
 * could carry. The bytes from each reply are appended to one MemoryDataStream, which is rewound to
 * position 0 before finishing so Seed reads from the start. Abort changes the state, so a reply
 * that arrives later fails the state check and throws.
 */
using System;
using Obtanix.Utility;
using Obtanix.Xcp.Command;

namespace Obtanix.Xcp.Operation
{
    internal class GetResourceSeed : XcpOperation
    {
        private enum State { Initialized, WaitForGetSeed, Finished, Aborted }
        private GetSeed _getSeed;
        private MemoryDataStream _seed;
        private readonly Resource _resource;
        private State _currentState;

        public GetResourceSeed(Resource resource, Action<XcpOperation> finished)
            : base(finished) { _resource = resource; }

        public MemoryDataStream Seed { get { return _seed; } }

        public override void Abort()
        {
            _currentState = State.Aborted;
            base.Abort();
        }

        protected override bool CanExecute { get { return _currentState == State.Initialized; } }

        protected override void BeginExecute() { SendFirstGetSeed(); }

        private void SendFirstGetSeed()
        {
            _currentState = State.WaitForGetSeed;
            _getSeed = new GetSeed(_resource, GetSeed.GetSeedMode.FirstPart, ApplicationProtocolConfiguration);
            Send(_getSeed);
        }

        protected override void CommandFinished(Command.Command command)
        {
            VerifyCurrentStateIs(State.WaitForGetSeed);
            // One reply holds at most the request limit minus the GetSeed header size. Example:
            // with a limit of 8, a header of 2 and 10 bytes remaining, min(10, 6) copies 6 bytes
            // now.
            var byteCount = Math.Min(_getSeed.RemainingSeedLength, RequestByteCountLimit - GetSeed.MessageStartSize);
            CopySeedData(byteCount);
            // If more remains than was just copied, another RemainingPart request is sent. In the
            // example 10 > 6, so it continues, and the next reply reports its own remainder.
            if (_getSeed.RemainingSeedLength > byteCount)
            {
                _getSeed = new GetSeed(_resource, GetSeed.GetSeedMode.RemainingPart, ApplicationProtocolConfiguration);
                Send(_getSeed);
            }
            else
            {
                // Rewound so that readers of Seed start at the first seed byte rather than at the
                // end of the writes.
                _seed.Position = 0;
                SignalFinished(true);
            }
        }

        private void CopySeedData(int numBytes)
        {
            // Created from the first reply so its byte order matches the device's reply stream. A
            // timeout sets it back to null, so the seed is built fresh.
            if (_seed == null)
                _seed = new MemoryDataStream(_getSeed.Seed.IsLittleEndian, true);

            for (var byteCount = 0; byteCount < numBytes; byteCount++)
                _seed.WriteUInt8(_getSeed.Seed.ReadUInt8());
        }

        protected override void SignalFinished(bool succeeded)
        {
            _currentState = State.Finished;
            base.SignalFinished(succeeded);
        }

        /// <summary>
        /// A timeout starts the seed over from FirstPart, and bytes already copied into the stream
        /// are discarded.
        /// </summary>
        protected override void ContinueAfterTimeOut() { _seed = null; BeginExecute(); }

        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }
    }
}
