// The base of the adapter channels: listeners, unrecoverable errors and disposal.
using System;
using System.ComponentModel;

namespace Obtanix.Can
{
    public abstract class CanChannel : ICanChannel
    {
        protected CanChannel(ISynchronizeInvoke synchronizingObject, ICanApplicationProtocolFactory applicationProtocolFactory)
        {
            SynchronizingObject = synchronizingObject;
            ApplicationProtocolFactory = applicationProtocolFactory;
        }

        ~CanChannel()
        {
            Dispose(false);
        }

        protected ISynchronizeInvoke SynchronizingObject { get; private set; }

        protected ICanApplicationProtocolFactory ApplicationProtocolFactory { get; private set; }

        public virtual event CanMessageReceived MessageReceived;

        public event Action<string> UnrecoverableError;

        public abstract string Identifier { get; }

        public bool IsDisposed { get; private set; }

        public abstract void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended);

        public abstract void Send(CanIdentifier identifier, byte[] data);

        public abstract void Clear();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        protected void CheckDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>
        /// Called on the reader's thread; listeners marshal to their own thread.
        /// </summary>
        protected void OnMessageReceived(ReceivedFrameInfo frameInfo)
        {
            var messageReceived = MessageReceived;
            if (messageReceived != null)
                messageReceived(this, frameInfo);
        }

        protected void SignalUnrecoverableError(string message)
        {
            var unrecoverableError = UnrecoverableError;
            if (unrecoverableError != null)
                unrecoverableError(message);
        }
    }
}
