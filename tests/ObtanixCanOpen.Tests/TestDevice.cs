using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Obtanix.Can;

namespace Obtanix.Tests
{
    // A CAN channel with one device on it: every sent frame goes to the device, whose answers come back from another thread.
    internal sealed class DeviceChannel : ICanChannel
    {
        private readonly Func<CanIdentifier, byte[], IEnumerable<KeyValuePair<CanIdentifier, byte[]>>> _device;
        public readonly List<byte[]> Sent = new List<byte[]>();

        public DeviceChannel(Func<CanIdentifier, byte[], IEnumerable<KeyValuePair<CanIdentifier, byte[]>>> device) { _device = device; }

        public event CanMessageReceived MessageReceived;
        public event Action<string> UnrecoverableError { add { } remove { } }
        public string Identifier { get { return "memory"; } }
        public bool IsDisposed { get; private set; }
        public void ReceiveFilterAllow(uint idPattern, uint mask, bool isExtended) { }
        public void Clear() { }
        public void Dispose() { IsDisposed = true; }

        public void Send(CanIdentifier identifier, byte[] data)
        {
            List<KeyValuePair<CanIdentifier, byte[]>> replies;
            lock (Sent)
            {
                Sent.Add((byte[])data.Clone());
                replies = new List<KeyValuePair<CanIdentifier, byte[]>>(_device(identifier, data));
            }
            ThreadPool.QueueUserWorkItem(_ => { foreach (var reply in replies) Receive(reply.Key, reply.Value); });
        }

        public void Receive(CanIdentifier identifier, byte[] data)
        {
            var received = MessageReceived;
            if (received != null) received(this, new ReceivedFrameInfo(identifier, data, DateTime.Now));
        }

        public static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException();
                Thread.Sleep(10);
            }
        }
    }
}
