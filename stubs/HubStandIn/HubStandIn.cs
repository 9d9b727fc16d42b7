// Stand-in for the hub device, which is not attached to these machines: a plain program that
// plays one hub ("H", 1) with one rotator ("R", 1) over TCP on 127.0.0.1, so the library's code
// can run. It answers from the state it keeps; it is not the device's firmware.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Jalrobex.Gemini.Stubs
{
    /// <summary>
    /// Serves one connection after another with the same device state. Usage: HubStandIn PORT
    /// [FIRMWARE]; port 0 takes a free port, which Port then gives.
    /// </summary>
    public sealed class HubStandIn : IDisposable
    {
        private const int StepsPerRelativeMove = 1000;
        private static readonly string[][] Networks =
        {
            new[] { @"Observatory", @"3", @"1", @"-48" },
            new[] { @"Dome-2G", @"2", @"1", @"-61" },
            new[] { @"Guest", @"0", @"1", @"-77" }
        };
        private static readonly HashSet<string> PayloadVerbs = new HashSet<string>
        {
            @"SETLED", @"SETSIP", @"SETHSM", @"SETHSG", @"SETHSD", @"SETWIP", @"SETWSM", @"SETWSG", @"SETWSD",
            @"WFSSID", @"WFSECM", @"WFSECK", @"WFWEPK", @"MOVEPA", @"DOMOVE", @"SETHOS", @"SETREV"
        };
        private readonly object stateLock = new object();
        private readonly string firmware;
        private readonly TcpListener listener;
        private TcpClient client;
        private Dictionary<string, string> hubConfig, wiredIP, wiFiIP, rotatorConfig;
        private Dictionary<string, string> pendingWired, pendingWiFiIP, pendingWiFi;
        private int step, targetStep, scanId, scanIndex = -1;

        public HubStandIn(int port, string firmware = @"1.3.1")
        {
            this.firmware = firmware;
            listener = new TcpListener(IPAddress.Loopback, port);
            Reset();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine(@"Usage: HubStandIn PORT [FIRMWARE]");
                Environment.Exit(2);
                return;
            }
            var standIn = new HubStandIn(port, args.Length > 1 ? args[1] : @"1.3.1");
            standIn.Start();
            Console.WriteLine($"Hub stand-in listening on 127.0.0.1:{standIn.Port}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(AcceptConnections) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
            client?.Close();
        }

        private void AcceptConnections()
        {
            while (true)
            {
                try
                {
                    client = listener.AcceptTcpClient();
                    Serve(client.GetStream());
                }
                catch (Exception ex) when (ex is SocketException || ex is InvalidOperationException)
                {
                    return;
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException)
                {
                }
                finally
                {
                    client?.Close();
                }
            }
        }

        /// <summary>
        /// Frames arrive with no line ending, so each one is cut out between '&lt;' and '&gt;'.
        /// </summary>
        private void Serve(NetworkStream stream)
        {
            var received = new StringBuilder();
            var buffer = new byte[1024];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                received.Append(Encoding.ASCII.GetString(buffer, 0, count));
                var text = received.ToString();
                int start, end;
                while ((start = text.IndexOf('<')) >= 0 && (end = text.IndexOf('>', start)) > 0)
                {
                    var reply = Answer(text.Substring(start + 1, end - start - 1));
                    if (reply != null)
                    {
                        var bytes = Encoding.ASCII.GetBytes(reply);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    text = text.Substring(end + 1);
                }
                received.Clear().Append(text);
            }
        }

        /// <summary>
        /// Frame body: class (1), number (1), transaction id (2), verb (6), payload.
        /// </summary>
        private string Answer(string frame)
        {
            if (frame.Length < 10 || !int.TryParse(frame.Substring(2, 2), out _))
            {
                return null;
            }
            var device = frame.Substring(0, 2);
            var verb = frame.Substring(4, 6);
            var payload = frame.Substring(10);
            var reply = new StringBuilder(@"!" + frame.Substring(2, 2) + "\n");
            lock (stateLock)
            {
                var values = device != @"H1" && device != @"R1" ? Error(1, @"No such device")
                    : payload.Length > 0 && !PayloadVerbs.Contains(verb) ? Error(3, @"Unexpected payload [" + payload + @"]")
                    : device == @"H1" ? HubCommand(verb, payload)
                    : RotatorCommand(verb, payload);
                foreach (var pair in values)
                {
                    reply.Append(pair.Key).Append(@" = ").Append(pair.Value).Append('\n');
                }
            }
            return reply.Append("END\n").ToString();
        }

        private IEnumerable<KeyValuePair<string, string>> HubCommand(string verb, string payload)
        {
            switch (verb)
            {
                case @"GETCFG":
                    return hubConfig;
                case @"GETSER":
                    return new Version(firmware) >= new Version(1, 3, 0)
                        ? Values(@"Serial Number", @"2041")
                        : Error(2, @"Unknown command");
                case @"SETLED":
                    return SetIf(hubConfig, @"LEDBrite", payload, int.TryParse(payload, out var level) && level >= 0 && level <= 100);
                case @"GETHIP":
                    return wiredIP;
                case @"GETWIP":
                    return wiFiIP;
                case @"SETSIP":
                case @"SETWIP":
                    return SetIf(verb == @"SETSIP" ? pendingWired : pendingWiFiIP, @"Def. IP", payload, IPAddress.TryParse(payload, out _));
                case @"SETHSM":
                case @"SETWSM":
                    return SetIf(verb == @"SETHSM" ? pendingWired : pendingWiFiIP, @"Def. Mask", payload, IPAddress.TryParse(payload, out _));
                case @"SETHSG":
                case @"SETWSG":
                    return SetIf(verb == @"SETHSG" ? pendingWired : pendingWiFiIP, @"Gateway", payload, IPAddress.TryParse(payload, out _));
                case @"SETHSD":
                case @"SETWSD":
                    return SetIf(verb == @"SETHSD" ? pendingWired : pendingWiFiIP, @"DHCP", payload, payload == @"0" || payload == @"1");
                case @"SAVEIP":
                    SaveIP(wiredIP, pendingWired, @"Wired IP");
                    return Values();
                case @"SAVEWF":
                    SaveIP(wiFiIP, pendingWiFiIP, @"WiFiAddr");
                    return Values();
                case @"SIPRST":
                    wiredIP = WiredDefaults();
                    hubConfig[@"Wired IP"] = wiredIP[@"IP"];
                    return Values();
                case @"WFSSID":
                    return SetIf(pendingWiFi, @"WiFiSSID", payload, payload.Length > 0 && payload.Length <= 32);
                case @"WFSECM":
                    return SetIf(pendingWiFi, @"WiFiSecM", payload, payload.Length == 1);
                case @"WFSECK":
                    return SetIf(pendingWiFi, @"WiFiSecK", payload, true);
                case @"WFWEPK":
                    return SetIf(pendingWiFi, @"WiFi WEP Key Index", payload, int.TryParse(payload, out var index) && index >= 1 && index <= 4);
                case @"PUSHWF":
                    foreach (var pair in pendingWiFi)
                    {
                        hubConfig[pair.Key] = pair.Value;
                    }
                    hubConfig[@"WiFiConn"] = @"1";
                    return Values();
                case @"WRESET":
                    ResetWiFi();
                    return Values();
                case @"WFSCAN":
                    scanId++;
                    scanIndex = 0;
                    return Values();
                case @"GETNET":
                    if (scanIndex < 0)
                    {
                        return Error(4, @"No scan results");
                    }
                    var network = Networks[scanIndex];
                    return Values(@"Scan  ID", scanId.ToString(), @"SC Index", scanIndex.ToString(), @"NetCount", Networks.Length.ToString(),
                        @"ScanSSID", network[0], @"Sec Mode", network[1], @"Net Type", network[2], @"Sig  Str", network[3], @"LoadDone", @"1");
                case @"NXTNET":
                    if (scanIndex < 0 || scanIndex + 1 >= Networks.Length)
                    {
                        return Error(4, @"No more networks");
                    }
                    scanIndex++;
                    return Values();
                case @"RESETH":
                    Reset();
                    return Values();
            }
            return Error(2, @"Unknown command");
        }

        private IEnumerable<KeyValuePair<string, string>> RotatorCommand(string verb, string payload)
        {
            var maxSteps = int.Parse(rotatorConfig[@"MaxSteps"]);
            switch (verb)
            {
                case @"GETSTA":
                    return Values(@"CurrStep", step.ToString(), @"TargStep", targetStep.ToString(),
                        @"CurentPA", ToInstPA(step, maxSteps), @"TargetPA", ToInstPA(targetStep, maxSteps),
                        @"IsMoving", @"0", @"IsHoming", @"0", @"Is Homed", @"1");
                case @"GETCFG":
                    return rotatorConfig;
                case @"MOVEPA":
                    if (!int.TryParse(payload, out var target) || target < 0 || target > 360000)
                    {
                        return Error(3, @"Position out of range");
                    }
                    step = targetStep = (int)Math.Round(target * (long)maxSteps / 360000.0);
                    return Values();
                case @"DOMOVE":
                    if (payload != @"0" && payload != @"1")
                    {
                        return Error(3, @"Bad direction");
                    }
                    step = targetStep = Math.Clamp(step + (payload == @"0" ? StepsPerRelativeMove : -StepsPerRelativeMove), 0, maxSteps);
                    return Values();
                case @"SETHOS":
                    return SetIf(rotatorConfig, @"HOnStart", payload, payload == @"0" || payload == @"1");
                case @"SETREV":
                    return SetIf(rotatorConfig, @"iReverse", payload, payload == @"0" || payload == @"1");
            }
            return Error(2, @"Unknown command");
        }

        private static string ToInstPA(int steps, int maxSteps)
        {
            return ((long)steps * 360000 / maxSteps).ToString();
        }

        private static IEnumerable<KeyValuePair<string, string>> SetIf(Dictionary<string, string> values, string key, string payload, bool valid)
        {
            if (!valid)
            {
                return Error(3, @"Invalid value [" + payload + @"]");
            }
            values[key] = payload;
            return Values();
        }

        private static IEnumerable<KeyValuePair<string, string>> Error(int id, string text)
        {
            return Values(@"ERROR ID", id.ToString(), @"ERROR TEXT", text);
        }

        private static Dictionary<string, string> Values(params string[] keysAndValues)
        {
            var values = new Dictionary<string, string>();
            for (var n = 0; n < keysAndValues.Length; n += 2)
            {
                values[keysAndValues[n]] = keysAndValues[n + 1];
            }
            return values;
        }

        /// <summary>
        /// Saved settings take effect; without DHCP the address and mask become the static ones.
        /// </summary>
        private void SaveIP(Dictionary<string, string> settings, Dictionary<string, string> pending, string configKey)
        {
            foreach (var pair in pending)
            {
                settings[pair.Key] = pair.Value;
            }
            if (settings[@"DHCP"] == @"0")
            {
                settings[@"IP"] = settings[@"Def. IP"];
                settings[@"Mask"] = settings[@"Def. Mask"];
            }
            hubConfig[configKey] = settings[@"IP"];
            pending.Clear();
        }

        private static Dictionary<string, string> WiredDefaults()
        {
            return Values(@"IP", @"192.0.2.10", @"Mask", @"255.255.255.0", @"Gateway", @"192.0.2.1", @"PNS", @"192.0.2.1",
                @"SNS", @"0.0.0.0", @"Def. IP", @"192.0.2.10", @"Def. Mask", @"255.255.255.0", @"DHCP", @"0",
                @"NetBIOS", @"GEMINI-HUB", @"MAC", @"02:00:00:00:00:01");
        }

        private void ResetWiFi()
        {
            wiFiIP = Values(@"IP", @"0.0.0.0", @"Mask", @"0.0.0.0", @"Gateway", @"0.0.0.0", @"PNS", @"0.0.0.0",
                @"SNS", @"0.0.0.0", @"Def. IP", @"198.51.100.20", @"Def. Mask", @"255.255.255.0", @"DHCP", @"1",
                @"NetBIOS", @"GEMINI-WIFI", @"MAC", @"02:00:00:00:00:02", @"Config", @"0");
            foreach (var pair in Values(@"WiFiConn", @"0", @"WiFiSSID", @"GeminiHub", @"WiFiAddr", @"0.0.0.0",
                @"WiFiSecM", @"N", @"WiFiSecK", @"none", @"WiFi WEP Key Index", @"1"))
            {
                hubConfig[pair.Key] = pair.Value;
            }
            pendingWiFi = new Dictionary<string, string>();
            pendingWiFiIP = new Dictionary<string, string>();
        }

        private void Reset()
        {
            wiredIP = WiredDefaults();
            hubConfig = Values(@"Firmware", firmware, @"Is Sleeping", @"0", @"LEDBrite", @"50", @"Wired IP", wiredIP[@"IP"],
                @"WiFi Mod", @"1", @"WiFiFVer", @"2.4.1", @"WiFiFVOk", @"1");
            ResetWiFi();
            pendingWired = new Dictionary<string, string>();
            rotatorConfig = Values(@"Nickname", @"Rotator", @"MaxSteps", @"36000", @"BLCompOn", @"0", @"BLCSteps", @"40",
                @"SkyPAOff", @"0", @"HOnStart", @"1", @"iReverse", @"1", @"MaxSpeed", @"800");
            step = targetStep = 0;
            scanId = 0;
            scanIndex = -1;
        }
    }
}
