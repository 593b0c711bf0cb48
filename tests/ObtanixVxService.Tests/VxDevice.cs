using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Tcp;
using Obtanix.VxService;

namespace Obtanix.Tests
{
    // A VxWorks service on 127.0.0.1: reads NUL-ended request fields and answers each request as the device would.
    internal sealed class VxDevice : IDisposable
    {
        private static readonly Dictionary<string, int> ArgumentCounts = new Dictionary<string, int>
        {
            { "35", 0 }, { "54", 2 }, { "9", 0 }, { "5", 0 }, { "4", 1 }, { "6", 0 }, { "11", 0 }, { "10", 1 }, { "57", 1 }, { "55", 0 }
        };

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Requests = new List<string>();
        public readonly ManualResetEvent ClientClosed = new ManualResetEvent(false);
        public volatile int AppState = 10;
        public Func<string, string, bool> AcceptLogin = (name, password) => true;
        public Func<string[], string[]> Override = request => null;

        public VxDevice()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public string[] RequestsSoFar() { lock (Requests) return Requests.ToArray(); }

        private void Serve()
        {
            try
            {
                using (var client = _listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var fields = new List<string>();
                    var field = new StringBuilder();
                    int next;
                    while ((next = stream.ReadByte()) != -1)
                    {
                        if (next != 0) { field.Append((char)next); continue; }
                        fields.Add(field.ToString());
                        field.Clear();
                        int count;
                        if (!ArgumentCounts.TryGetValue(fields[0], out count) || fields.Count < count + 1) continue;
                        var request = fields.ToArray();
                        fields.Clear();
                        lock (Requests) Requests.Add(string.Join(" ", request));
                        var reply = Encoding.ASCII.GetBytes(string.Concat((Override(request) ?? Reply(request)).Select(f => f + "\0")));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception) { }
            ClientClosed.Set();
        }

        private string[] Reply(string[] request)
        {
            switch (request[0])
            {
                case "35": return new[] { "35", "0", "35:Control1:127.0.0.1:VxWorks:00-11-22-33-44-55" };
                case "54": return AcceptLogin(request[1], request[2]) ? new[] { "54", "0", "Welcome" } : new[] { "54", "127", "Bad", "Password" };
                case "9": return new[] { "9", "0", "app.out", AppState.ToString(), "ok" };
                case "10": return new[] { "10", "0", "PN1" };
                default: return new[] { request[0], "0" };
            }
        }

        public void Dispose() { _listener.Stop(); }

        // Opens a network of the service's protocol to the device, the way the update loader factory builds it.
        public TcpNetwork OpenNetwork(ThreadSynchronizer sync, Action<Session> sessionCreated, Action<string> connectFailed)
        {
            var factories = new ITcpApplicationProtocolFactory[] { new Obtanix.VxService.Tcp.ApplicationProtocolFactory(sync) };
            return sync.Run(() =>
            {
                var network = new TcpNetwork(new UpdateLoaderFactory.VxServiceNetworkPropertiesStore(factories), sync, factories);
                ((NetworkProperties)network.Properties).LastConnectedDeviceIdsForSelectedProtocol =
                    new[] { new NetworkProperties.DeviceIdentifier("127.0.0.1", Port) };
                network.SessionCreated += session => sessionCreated((Session)session);
                network.Connect(false, connectFailed);
                return network;
            });
        }

        public static void Supply(ISession session, params AccountBasedSecurityCredentials[] credentials)
        {
            var remaining = new Queue<AccountBasedSecurityCredentials>(credentials);
            session.CredentialsRequested += (s, supplied) => supplied(remaining.Dequeue());
        }

        public static bool WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }
    }
}
