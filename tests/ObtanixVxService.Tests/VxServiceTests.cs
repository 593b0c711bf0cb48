using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Firmware;
using Obtanix.Tcp;
using Obtanix.Tests;
using Obtanix.VxService;
using Obtanix.VxService.Commands;
using Xunit;

namespace ObtanixVxService.Tests
{
    public class VxServiceTests
    {
        private static readonly AccountBasedSecurityCredentials User = new AccountBasedSecurityCredentials("user", "secret1");

        [Fact]
        public void SessionPollsTheApplicationStatusOverTcp()
        {
            using (var sync = new ThreadSynchronizer())
            using (var device = new VxDevice())
            {
                Session session = null;
                var connected = new ManualResetEvent(false);
                var network = device.OpenNetwork(sync, s =>
                {
                    session = s;
                    VxDevice.Supply(s, User);
                    s.Connected += (x, reconnected) => connected.Set();
                }, id => { });
                Assert.True(connected.WaitOne(5000));
                Assert.Equal("Control1", session.DeviceId);
                Assert.Equal(GetAppStatus.State.Stopped, sync.Run(() => session.ApplicationStatus));
                Assert.Contains("54 user secret1", device.RequestsSoFar());

                device.AppState = 9;
                Assert.True(VxDevice.WaitUntil(() => sync.Run(() => session.ApplicationStatus) == GetAppStatus.State.Running));

                sync.Run(() => network.Dispose());
                Assert.True(device.ClientClosed.WaitOne(5000));
                Assert.True(session.IsDisposed);
            }
        }

        [Fact]
        public void UpdateLoadsAndRebootsTheDevice()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "[Update]\nPlatformId=PN1\nPreLoad=StopApplication\nPostLoad=RebootDevice\n[Items]\n");
            using (var sync = new ThreadSynchronizer())
            using (var device = new VxDevice())
            {
                Session session = null;
                var connected = new ManualResetEvent(false);
                var network = device.OpenNetwork(sync, s =>
                {
                    session = s;
                    VxDevice.Supply(s, User);
                    s.Connected += (x, reconnected) => connected.Set();
                }, id => { });
                Assert.True(connected.WaitOne(5000));

                var finished = new ManualResetEvent(false);
                var states = new List<string>();
                var writes = new List<long>();
                string failure = null;
                sync.Run(() =>
                {
                    var loader = new UpdateLoader(new ImmutableUpdateInfo(file), network, session, null, User, sync);
                    loader.StartLoading(() => finished.Set(), f => failure = f, states.Add, null, writes.Add, null);
                });
                Assert.True(finished.WaitOne(5000), failure);
                // The application was already stopped, so no stop command went out before the reboot.
                Assert.Equal(new[] { "Loading the update...", "Rebooting the device...", "Update loading complete." }, states);
                Assert.Equal(new long[] { 0 }, writes);
                Assert.Contains("11", device.RequestsSoFar());
                Assert.DoesNotContain("5", device.RequestsSoFar());
                Assert.True(device.ClientClosed.WaitOne(5000));
            }
            File.Delete(file);
        }

        [Fact]
        public void StoppingAnApplicationThatIsAlreadyStoppedSendsNoStopCommand()
        {
            using (var sync = new ThreadSynchronizer())
            using (var device = new VxDevice())
            {
                Session session = null;
                var connected = new ManualResetEvent(false);
                var network = device.OpenNetwork(sync, s =>
                {
                    session = s;
                    VxDevice.Supply(s, User);
                    s.Connected += (x, reconnected) => connected.Set();
                }, id => { });
                Assert.True(connected.WaitOne(5000));

                var finished = new ManualResetEvent(false);
                string failure = null;
                sync.Run(() => new Obtanix.VxService.Operations.StopOperation(session.Connection, sync).BeginExecute(() => finished.Set(), f => failure = f));
                // The stopped state is polled again during the 5 s wait before the stop finishes.
                Assert.True(finished.WaitOne(10000), failure);
                Assert.DoesNotContain("5", device.RequestsSoFar());
                sync.Run(() => network.Dispose());
            }
        }

        private sealed class ServiceProvider : IUpdateLoaderFactoryServiceProvider
        {
            public INetwork Network;
            public string Failure;
            public readonly ManualResetEvent Failed = new ManualResetEvent(false);
            public void UpdateFileIncompatible() { }
            public void GetSessionCredentials(ISession session, Action<AccountBasedSecurityCredentials> supplied) { supplied(User); }
            public void PlatformIdMismatch(Action continueBuild) { }
            public void StateChanged(string stateDescription) { }
            public void BuildFailure(string failure) { Failure = failure; Failed.Set(); }
            public void GetNetwork(Action<INetwork, ISession> setNetwork) { setNetwork(Network, null); }
            public void GetNetworkAndSession(Action<INetwork, ISession> setNetworkAndSession) { setNetworkAndSession(Network, null); }
        }

        [Fact]
        public void RefusedServiceConnectionIsReportedAsBuildFailure()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "[Update]\nPostLoad=None\n");
            using (var sync = new ThreadSynchronizer())
            {
                var factories = new ITcpApplicationProtocolFactory[] { new Obtanix.VxService.Tcp.ApplicationProtocolFactory(sync) };
                var provider = new ServiceProvider();
                IUpdateLoader built = null;
                sync.Run(() =>
                {
                    provider.Network = new TcpNetwork(new UpdateLoaderFactory.VxServiceNetworkPropertiesStore(factories), sync, factories);
                    ((NetworkProperties)provider.Network.Properties).LastConnectedDeviceIdsForSelectedProtocol =
                        new[] { new NetworkProperties.DeviceIdentifier("127.0.0.1", 5000) };
                    // The factory goes to the service port (667) of the application's host, where nothing listens here.
                    new UpdateLoaderFactory(new ImmutableUpdateInfo(file), loader => built = loader, provider, sync).Build();
                });
                Assert.True(provider.Failed.WaitOne(5000));
                Assert.Equal("Unable to connect to device 127.0.0.1. Try again later.", provider.Failure);
                Assert.Null(built);
            }
            File.Delete(file);
        }

        [Fact]
        public void RefusedLoginAsksForCredentialsAgain()
        {
            using (var sync = new ThreadSynchronizer())
            using (var device = new VxDevice())
            {
                device.AcceptLogin = (name, password) => password == "secret1";
                Session session = null;
                var connected = new ManualResetEvent(false);
                var network = device.OpenNetwork(sync, s =>
                {
                    session = s;
                    VxDevice.Supply(s, new AccountBasedSecurityCredentials("user", "wrong"), User);
                    s.Connected += (x, reconnected) => connected.Set();
                }, id => { });
                Assert.True(connected.WaitOne(5000));
                Assert.Equal(new[] { "54 user wrong", "54 user secret1" }, Array.FindAll(device.RequestsSoFar(), r => r.StartsWith("54")));
                Assert.Same(User, session.Security.LastLoginCredentials);
                sync.Run(() => network.Dispose());
            }
        }

        [Fact]
        public void ReplyToAnotherCommandAbortsTheSession()
        {
            using (var sync = new ThreadSynchronizer())
            using (var device = new VxDevice())
            {
                var connected = new ManualResetEvent(false);
                var aborted = new ManualResetEvent(false);
                var network = device.OpenNetwork(sync, s =>
                {
                    VxDevice.Supply(s, User);
                    s.Connected += (x, reconnected) => connected.Set();
                    s.Aborted += x => aborted.Set();
                }, id => { });
                Assert.True(connected.WaitOne(5000));
                device.Override = request => request[0] == "9" ? new[] { "5", "0" } : null;
                Assert.True(aborted.WaitOne(5000));
                Assert.True(device.ClientClosed.WaitOne(5000));
                sync.Run(() => network.Dispose());
            }
        }

        [Fact]
        public void ReplyFieldsAreParsedByState()
        {
            GetAppStatus status = null;
            var getStatus = new GetAppStatus(c => status = (GetAppStatus)c);
            foreach (var field in new[] { "9", "0", "app.out", "9" }) getStatus.AcceptReply(field, true);
            getStatus.AcceptReply("ok", false);
            Assert.True(status.IsRunning);
            Assert.Equal("app.out", status.ApplicationName);

            Command refused = null;
            var login = new Login(User, c => refused = c);
            foreach (var field in new[] { "54", "127", "Bad" }) login.AcceptReply(field, true);
            login.AcceptReply("Password", false);
            Assert.False(refused.DidSucceed);
            Assert.Equal("Bad Password", refused.ErrorMessage);

            string error = null;
            var stop = new StopApp(c => { });
            stop.Failed += (c, message) => error = message;
            stop.AcceptReply("9", true);
            Assert.Equal("Message reply has unexpected command identifier.", error);
            Assert.True(stop.IsAborted);
        }

        [Fact]
        public void FileThatIsNoUpdateDescriptionIsRejectedAsFormat()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<ServiceInterfaceDefinition/>");
            Assert.Throws<FormatException>(() => new ImmutableUpdateInfo(file));
            File.WriteAllText(file, "[Update]\nPostLoad=Explode\n");
            Assert.Throws<FormatException>(() => new ImmutableUpdateInfo(file));
            File.Delete(file);
        }
    }
}
