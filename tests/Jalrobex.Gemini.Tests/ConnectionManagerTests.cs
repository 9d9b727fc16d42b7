using System;
using System.Net.Sockets;
using Jalrobex.Gemini.Stubs;
using Xunit;

namespace Jalrobex.Gemini.Tests
{
    public class ConnectionManagerTests
    {
        [Fact]
        public void ClientsShareOneConnectionUntilTheLastDisconnects()
        {
            var manager = new ConnectionManager();
            // With no endpoint set, ConnectClient throws ASCOM's InvalidOperationException, not
            // the System one.
            Assert.Throws<ASCOM.InvalidOperationException>(() => manager.ConnectClient(manager.GetNewClientId()));

            using (var standIn = new HubStandIn(0))
            {
                standIn.Start();
                manager.SetHubConnectionEndpoint(@"127.0.0.1:" + standIn.Port);
                var first = manager.GetNewClientId();
                var second = manager.GetNewClientId();
                manager.ConnectClient(first);
                var shared = manager.HubController;
                manager.ConnectClient(second);
                // Connecting the same id a second time leaves the count at 2, so a repeated
                // connect is not counted twice.
                manager.ConnectClient(second);
                Assert.Same(shared, manager.HubController);
                Assert.Equal(2, manager.ConnectedClientCount);

                // More commands than two-digit transaction ids, so the ids must wrap.
                for (var n = 0; n < 120; n++)
                {
                    shared.GetConfiguration();
                }
                // The configuration still binds after the ids have wrapped, so replies are still
                // matched to their commands.
                Assert.Equal(@"1.3.1", shared.HubConfiguration.FirmwareVersion);

                manager.DisconnectClient(first);
                // One client is still connected, so the shared controller stays open.
                Assert.True(shared.IsOpen);
                Assert.False(manager.IsClientConnected(first));
                manager.DisconnectClient(second);
                // The last client leaving closes the controller and clears HubController.
                Assert.False(shared.IsOpen);
                Assert.Null(manager.HubController);

                manager.ConnectClient(first);
                // Reconnecting builds a new controller instead of reopening the closed one.
                Assert.NotSame(shared, manager.HubController);
                Assert.True(manager.HubController.IsOpen);
                manager.DisconnectAllClients();
                Assert.Equal(0, manager.ConnectedClientCount);
            }
        }

        [Fact]
        public void ConnectClientRetriedOnceTheHubIsUpOpensIt()
        {
            var manager = new ConnectionManager();
            var client = manager.GetNewClientId();
            var gone = new HubStandIn(0);
            gone.Start();
            var port = gone.Port;
            gone.Dispose();
            manager.SetHubConnectionEndpoint(@"127.0.0.1:" + port);
            // The socket failure reaches the caller as a raw SocketException.
            Assert.Throws<SocketException>(() => manager.ConnectClient(client));

            using (var standIn = new HubStandIn(port))
            {
                standIn.Start();
                // The same client id is retried on the same endpoint, and this time Open completes
                // and the configuration is read.
                manager.ConnectClient(client);
                Assert.True(manager.HubController.IsOpen);
                Assert.Equal(@"1.3.1", manager.HubController.HubConfiguration.FirmwareVersion);
                manager.DisconnectAllClients();
            }
        }
    }
}
