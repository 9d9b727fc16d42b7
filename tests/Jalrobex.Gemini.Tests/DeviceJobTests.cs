using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jalrobex.Gemini.Stubs;
using Xunit;

namespace Jalrobex.Gemini.Tests
{
    /// <summary>
    /// Each job runs through a HubController over TCP to the hub stand-in on a free loopback port.
    /// </summary>
    public class DeviceJobTests : IDisposable
    {
        private readonly List<IDisposable> peers = new List<IDisposable>();
        /// <summary>
        /// Every controller made by Connect, closed first in Dispose.
        /// </summary>
        private readonly List<HubController> hubs = new List<HubController>();
        private readonly HubController hub;

        public DeviceJobTests()
        {
            hub = Connect(StartStandIn(@"1.3.1"));
        }

        public void Dispose()
        {
            hubs.ForEach(h => h.Close());
            peers.ForEach(s => s.Dispose());
        }

        private int StartStandIn(string firmware)
        {
            var standIn = new HubStandIn(0, firmware);
            standIn.Start();
            peers.Add(standIn);
            return standIn.Port;
        }

        private HubController Connect(int port)
        {
            // With a maximum of 99, transaction ids run 1 to 99 and then start again at 1, as the
            // wrap test in ProtocolTests shows for a maximum of 3.
            var controller = new HubController(new TcpCommunicationChannel(new TcpDeviceEndpoint(@"127.0.0.1", port)), new CyclicalTransactionIdGenerator(99));
            // Open happens before returning, so every controller a test receives, including the
            // one from the constructor, is already connected.
            controller.Open();
            hubs.Add(controller);
            return controller;
        }

        [Fact]
        public void HubConfigurationGivesFirmwareLedAndWiFi()
        {
            var configuration = hub.HubConfiguration;
            Assert.Equal(@"1.3.1", configuration.FirmwareVersion);
            Assert.Equal(50, configuration.LedBrightness);
            Assert.True(configuration.WiFiInstalled);
            Assert.False(configuration.WiFiConnected);
            Assert.Equal(@"GeminiHub", configuration.WiFiServiceSetIdentifier);
            Assert.Equal(1, configuration.WiFiKeyIndex);
        }

        [Fact]
        public void SerialNumberNeedsFirmware130()
        {
            Assert.Equal(@"1.3.1", hub.HubConfiguration.FirmwareVersion);
            // Firmware 1.3.1 reports serial 2041, and a WiFi scan in between does not clear it.
            Assert.Equal(2041, hub.SerialNumber);
            hub.PerformWiFiScan();
            Assert.Equal(2041, hub.SerialNumber);

            var older = Connect(StartStandIn(@"1.2.9"));
            Assert.Equal(@"1.2.9", older.HubConfiguration.FirmwareVersion);
            // Firmware 1.2.9 gives a serial of 0, so the serial number is only read from newer
            // firmware.
            Assert.Equal(0, older.SerialNumber);
        }

        [Fact]
        public void LedBrightnessChangesTheNextConfiguration()
        {
            hub.SetLedBrightness(80);
            // The new value shows in HubConfiguration straight after the set.
            Assert.Equal(80, hub.HubConfiguration.LedBrightness);
            // 101 is rejected before anything is sent. The fresh GetConfiguration still shows 80,
            // so the hub never received it.
            Assert.Throws<ArgumentException>(() => hub.SetLedBrightness(101));
            hub.GetConfiguration();
            Assert.Equal(80, hub.HubConfiguration.LedBrightness);
        }

        [Fact]
        public void IPSettingsAreReadChangedAndReset()
        {
            // The cached IP settings are already filled in once Open returns.
            Assert.Equal(@"192.0.2.10", hub.CachedHubIPSettings.CurrentIP);
            Assert.True(hub.CachedWiFiIPSettings.CurrentDHCP);

            // The final false turns DHCP off, which the later CurrentDHCP check on the WiFi
            // settings confirms.
            hub.ConfigureHubIPSettings(IPAddress.Parse(@"192.0.2.77"), IPAddress.Parse(@"255.255.0.0"), IPAddress.Parse(@"192.0.2.254"), false);
            hub.ConfigureWiFiIPSettings(IPAddress.Parse(@"198.51.100.5"), IPAddress.Parse(@"255.255.255.0"), IPAddress.Parse(@"198.51.100.1"), false);
            // Both settings are read again before the cached values are checked.
            hub.GetHubIPConfiguration();
            hub.GetWiFiIPConfiguration();
            Assert.Equal(@"192.0.2.77", hub.CachedHubIPSettings.CurrentIP);
            Assert.Equal(@"255.255.0.0", hub.CachedHubIPSettings.CurrentDefaultMask);
            Assert.Equal(@"198.51.100.5", hub.CachedWiFiIPSettings.CurrentIP);
            Assert.False(hub.CachedWiFiIPSettings.CurrentDHCP);

            // Resetting wired Ethernet restores only the hub address; the WiFi address set above
            // is kept.
            hub.ResetWiredEthernet();
            hub.GetHubIPConfiguration();
            Assert.Equal(@"192.0.2.10", hub.CachedHubIPSettings.CurrentIP);
            Assert.Equal(@"198.51.100.5", hub.CachedWiFiIPSettings.CurrentIP);
        }

        [Fact]
        public void WiFiScanAndConfiguration()
        {
            hub.PerformWiFiScan();
            // The scan reports three networks, with the buffer on the first entry.
            Assert.Equal(3, hub.HubScan.ScanCount);
            Assert.Equal(@"Observatory", hub.HubScan.ScanSSID);
            // Advancing moves the buffer to index 1 and the next network's SSID.
            hub.AdvanceScanBuffer();
            Assert.Equal(1, hub.HubScan.ScanIndex);
            Assert.Equal(@"Dome-2G", hub.HubScan.ScanSSID);

            // Sets the SSID, a security mode character and key index 2, all of which show in the
            // next configuration.
            hub.ConfigureWiFi(@"Dome-2G", 'W', @"secret", 2);
            hub.GetConfiguration();
            Assert.Equal(@"Dome-2G", hub.HubConfiguration.WiFiServiceSetIdentifier);
            Assert.Equal(@"W", hub.HubConfiguration.WiFiSecurityMode);
            Assert.Equal(2, hub.HubConfiguration.WiFiKeyIndex);
            // An empty SSID and a 33-character SSID throw ArgumentException; key index 5 throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentException>(() => hub.ConfigureWiFi(@"", 'W', @"secret"));
            Assert.Throws<ArgumentException>(() => hub.ConfigureWiFi(new string('s', 33), 'W', @"secret"));
            Assert.Throws<ArgumentOutOfRangeException>(() => hub.ConfigureWiFi(@"Guest", 'W', @"secret", 5));

            hub.ResetWiFiControllerToDefaults();
            hub.GetConfiguration();
            Assert.Equal(@"GeminiHub", hub.HubConfiguration.WiFiServiceSetIdentifier);
        }

        [Fact]
        public void FactoryResetRestoresTheStartState()
        {
            hub.SetLedBrightness(10);
            // The brightness of 10 goes back to the start value of 50.
            hub.FactoryReset();
            Assert.Equal(50, hub.HubConfiguration.LedBrightness);
        }

        [Fact]
        public void RefusedCommandsAndSilentPeersThrow()
        {
            // No scan has been made, so the hub refuses to advance, and its refusal text becomes
            // the exception message.
            var refused = Assert.Throws<InvalidOperationException>(() => hub.AdvanceScanBuffer());
            Assert.Equal(@"No more networks", refused.Message);

            // Peers are closed after the hubs, in Dispose.
            var silentPeer = new TcpListener(IPAddress.Loopback, 0);
            silentPeer.Start();
            peers.Add(silentPeer);
            // The handshake completes in the listener's backlog, so Connect returns before
            // AcceptTcpClient even though the peer never replies.
            var silent = Connect(((IPEndPoint)silentPeer.LocalEndpoint).Port);
            peers.Add(silentPeer.AcceptTcpClient());
            // The accepted socket never answers, so the command fails with TimeoutException
            // instead of hanging.
            Assert.Throws<TimeoutException>(() => silent.GetConfiguration());
        }

        [Fact]
        public void HubThatGoesAwayAnswersAgainOnTheSamePort()
        {
            var gone = new HubStandIn(0);
            gone.Start();
            peers.Add(gone);
            var port = gone.Port;
            var restarted = Connect(port);
            restarted.SetLedBrightness(80);

            gone.Dispose();
            Assert.True(SpinWait.SpinUntil(() => !restarted.IsOpen, 5000));
            Assert.False(new Rotator(restarted).Connected);

            var back = new HubStandIn(port);
            back.Start();
            peers.Add(back);
            Assert.Equal(50, restarted.HubConfiguration.LedBrightness);
            Assert.True(restarted.IsOpen);
        }

        [Fact]
        public void RotatorStatusAndConfiguration()
        {
            var rotator = new Rotator(hub);
            // Position adds this offset to the step position: 0 steps reads as 20 degrees.
            rotator.SkyPAOffset = 20;
            Assert.Equal(0, rotator.PositionInSteps);
            Assert.Equal(20f, rotator.Position);
            Assert.False(rotator.Moving);
            Assert.True(rotator.Homed);
            Assert.Equal(@"Rotator", rotator.Nickname);
            // 36000 steps make the full range, so one step is a hundredth of a degree.
            Assert.Equal(36000, rotator.MaxPositionInSteps);
            Assert.False(rotator.BacklashCompensationEnabled);
            Assert.Equal(40, rotator.BacklashCompensationSteps);
            Assert.False(rotator.DirectionReversed);
        }

        [Fact]
        public void RotatorMovesAndStopsAtItsLimits()
        {
            var relativeMoves = 0;
            // Counts only DOMOVE transactions, which are the relative moves.
            hub.TransactionCompleted += (sender, e) => relativeMoves += e.Transaction.CommandVerb == @"DOMOVE" ? 1 : 0;
            var rotator = new Rotator(hub);

            // 180000 gives 18000 steps and 180 degrees, so the argument is ten times the step
            // count. 360001 is one past the accepted maximum of 360000.
            rotator.MoveToRotator(180000);
            Assert.Equal(18000, rotator.PositionInSteps);
            Assert.Equal(180f, rotator.Position);
            Assert.Throws<PositionOutOfRangeException>(() => rotator.MoveToRotator(360001));
            // A forward relative move adds 1000 steps, and a reverse move takes them back off.
            rotator.BeginRelativeMove(MoveDirection.Forward);
            Assert.Equal(19000, rotator.PositionInSteps);
            rotator.BeginRelativeMove(MoveDirection.Reverse);
            Assert.Equal(18000, rotator.PositionInSteps);
            Assert.Equal(2, relativeMoves);

            // At 360000, which is 36000 steps and the limit, a forward move sends no DOMOVE. A
            // reverse move at 0 sends none either, so the count stays 2 and the position stays 0.
            rotator.MoveToRotator(360000);
            rotator.BeginRelativeMove(MoveDirection.Forward);
            rotator.MoveToRotator(0);
            rotator.BeginRelativeMove(MoveDirection.Reverse);
            Assert.Equal(0, rotator.PositionInSteps);
            Assert.Equal(2, relativeMoves);
        }

        [Fact]
        public void RotatorSettingsShowInTheNextConfiguration()
        {
            var rotator = new Rotator(hub);
            Assert.True(rotator.CurrentConfiguration.HomeAtStartup);
            // The setter's change is visible in CurrentConfiguration at once.
            rotator.SetHomeAtStartup(false);
            Assert.False(rotator.CurrentConfiguration.HomeAtStartup);
            rotator.SetDirectionReversed(true);
            Assert.True(rotator.DirectionReversed);
        }
    }
}
