/*
 * Tests SerialCommunicationChannel against a fake ISerialPort built with DispatchProxy, so no
 * hardware is involved. FakePort handles open, close, IsOpen, writes, reads and DataReceived
 * subscription. Its Receive queues text and raises DataReceived the way a real port would. Channel
 * pre-queues the replies that Open reads while probing. The tests cover lines split across chunks,
 * Open refusing a silent port or a foreign device, and NewLine on GeminiSerialPort.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using Xunit;

namespace Jalrobex.Gemini.Tests
{
    public class SerialCommunicationChannelTests
    {
        /// <summary>
        /// A substitute ISerialPort: ReadExisting hands out the queued text, Write records.
        /// </summary>
        public class FakePort : DispatchProxy
        {
            /// <summary>
            /// Each ReadExisting call dequeues one queued chunk.
            /// </summary>
            public readonly Queue<string> Incoming = new Queue<string>();
            public readonly List<string> Written = new List<string>();
            /// <summary>
            /// Holds the handler the channel subscribes through add_DataReceived, so Receive can
            /// raise it.
            /// </summary>
            public SerialDataReceivedEventHandler DataReceived;
            public bool Open;

            public void Receive(string text)
            {
                Incoming.Enqueue(text);
                // SerialDataReceivedEventArgs has no public constructor, so reflection builds one
                // for SerialData.Chars.
                var args = (SerialDataReceivedEventArgs)Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);
                DataReceived(this, args);
            }

            /// <summary>
            /// Dispatches on method name; property accessors arrive as get_ or add_ names. Unlisted
            /// members do nothing and return null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case @"Open":
                    case @"Close":
                        Open = method.Name == @"Open";
                        break;
                    case @"get_IsOpen":
                        return Open;
                    case @"Write":
                        Written.Add((string)args[0]);
                        break;
                    case @"ReadExisting":
                        // An empty string stands for no data waiting.
                        return Incoming.Count > 0 ? Incoming.Dequeue() : @"";
                    case @"add_DataReceived":
                        DataReceived += (SerialDataReceivedEventHandler)args[0];
                        break;
                }
                return null;
            }
        }

        private static (SerialCommunicationChannel, FakePort) Channel(params string[] probeReplies)
        {
            // The proxy's runtime type derives from FakePort, so casting through object reaches
            // the fake's queues.
            var port = DispatchProxy.Create<ISerialPort, FakePort>();
            var fake = (FakePort)(object)port;
            foreach (var reply in probeReplies)
            {
                fake.Incoming.Enqueue(reply);
            }
            return (new SerialCommunicationChannel(new SerialDeviceEndpoint(@"/dev/ttyUSB0"), port), fake);
        }

        [Fact]
        public void LinesAreReassembledAcrossChunks()
        {
            var (channel, fake) = Channel("!23\nERROR ID = 1\nEND\n");
            var lines = new List<string>();
            channel.DataReceived += (sender, e) => lines.AddRange(e.ReceivedData);
            channel.Open();
            // Open writes exactly one GETSTA probe. The queued reply carries the same id 23, and
            // Open accepts it.
            Assert.Equal(new[] { @"<F123GETSTA>" }, fake.Written);

            fake.Receive("!05\nLEDBr");
            fake.Receive(@"ite = 5");
            // Only whole lines are raised: "!05" at once, while the partial "LEDBr" and "ite = 5"
            // are held back.
            Assert.Equal(new[] { @"!05" }, lines);
            fake.Receive("0\nEND\n");
            // The newline in the third chunk completes "LEDBrite = 50", and the buffered text
            // joins it.
            Assert.Equal(new[] { @"!05", @"LEDBrite = 50", @"END" }, lines);
        }

        [Fact]
        public void OpenRefusesASilentPortAndAForeignDevice()
        {
            var (silent, silentPort) = Channel();
            // With no reply queued, Open throws and the port is left closed. Assert.Throws
            // requires the exact Exception type.
            Assert.Throws<Exception>(() => silent.Open());
            Assert.False(silentPort.Open);
            Assert.False(silent.IsOpen);

            // A reply in another device's error form is refused the same way, and the port is
            // closed again.
            var (foreign, foreignPort) = Channel("ER=3 Unknown Command Received\n");
            Assert.Throws<Exception>(() => foreign.Open());
            Assert.False(foreignPort.Open);
        }

        [Fact]
        public void NewLineSetOnGeminiSerialPortFramesThePortsLines()
        {
            var port = new GeminiSerialPort();
            port.NewLine = "\r\n";
            // The value set through GeminiSerialPort is the one on the underlying SerialPort.
            Assert.Equal("\r\n", ((SerialPort)port).NewLine);
        }
    }
}
