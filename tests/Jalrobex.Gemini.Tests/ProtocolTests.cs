/*
 * Tests the protocol layer with no connection at all: parsing connection strings into serial or
 * TCP endpoints, framing commands, binding reply keys to properties, parsing reply lines, and
 * wrapping transaction ids. Parse feeds lines one at a time into RxParserStateMachine and collects
 * each finished DeviceResponse from its callback, in the order the responses complete.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Jalrobex.Gemini.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void ConnectionStringsGiveTheirEndpoints()
        {
            // The serial form is port name, a colon, then baud, parity, data bits and stop bits;
            // ToString gives the same string back.
            var serial = Assert.IsType<SerialDeviceEndpoint>(GeminiDeviceEndpoint.FromConnectionString(@"/dev/ttyUSB0:115200,None,8,One"));
            Assert.Equal(@"/dev/ttyUSB0", serial.PortName);
            Assert.Equal(@"COM3:9600,Even,7,Two", GeminiDeviceEndpoint.FromConnectionString(@"COM3:9600,Even,7,Two").ToString());
            // An address with a port gives a TCP endpoint.
            var tcp = Assert.IsType<TcpDeviceEndpoint>(GeminiDeviceEndpoint.FromConnectionString(@"127.0.0.1:9760"));
            Assert.Equal(9760, tcp.Port);
            // A string with no colon form matches neither endpoint type.
            Assert.Throws<ArgumentException>(() => GeminiDeviceEndpoint.FromConnectionString(@"hub"));
        }

        [Fact]
        public void CommandsAreFramedWithClassNumberIdVerbAndPayload()
        {
            // A frame is '<', class letter, device number, a two-digit id (5 becomes 05), the
            // verb, the payload and '>'.
            Assert.Equal(@"<R105MOVEPA180000>", new DeviceTransaction(5, @"MOVEPA", new DeviceIdentifier(@"R", 1), 180000).GetFramedCommand());
            // A null payload adds nothing after the verb.
            Assert.Equal(@"<H142GETCFG>", new DeviceTransaction(42, @"GETCFG", new DeviceIdentifier(@"H", 1), null).GetFramedCommand());
        }

        [Fact]
        public void BinderSetsMarkedPropertiesAndLeavesMissingKeysAtDefault()
        {
            // Keys such as "LEDBrite" map to marked properties and "WiFi Mod = 1" binds as true.
            // WiFiConnected and the SSID are absent from the reply, so they stay false and null.
            var response = Parse(@"!01", @"Firmware = 1.3.1", @"LEDBrite = 40", @"WiFi Mod = 1", @"END")[0];
            var info = response.BindProperties<HubInfo>();
            Assert.Equal(@"1.3.1", info.FirmwareVersion);
            Assert.Equal(40, info.LedBrightness);
            Assert.True(info.WiFiInstalled);
            Assert.False(info.WiFiConnected);
            Assert.Null(info.WiFiServiceSetIdentifier);
            // The static form binds the same response to another type; its key is absent here, so
            // SerialNumber stays 0.
            Assert.Equal(0, PropertyBinder.BindProperties<SerialNumberResponse>(response).SerialNumber);

            // A flag value of 2 is neither 0 nor 1, so binding throws.
            var badFlag = Parse(@"!02", @"WiFi Mod = 2", @"END")[0];
            Assert.Throws<ArgumentException>(() => badFlag.BindProperties<HubInfo>());
        }

        [Fact]
        public void ParserSkipsStrayLinesAndLetsANewHeaderAbandonAReply()
        {
            // The line before any header is dropped. "!07" is abandoned when "!08" arrives, so A
            // is lost. A bare "!" still makes a response, with a null id.
            var responses = Parse(@"LEDBrite = 1", @"!07", @"A = 1", @"!08", @"B = 2", @"END", @"!", @"C = 3", @"END");
            Assert.Equal(2, responses.Count);
            Assert.Equal(8, responses[0].TransactionId);
            Assert.False(responses[0].ContainsKey(@"A"));
            Assert.Equal(@"2", responses[0][@"B"]);
            // RawPayload keeps the header and END lines together with the body.
            Assert.Equal(new[] { @"!08", @"B = 2", @"END" }, responses[0].RawPayload);
            Assert.Null(responses[1].TransactionId);
            Assert.Equal(@"3", responses[1][@"C"]);
        }

        [Fact]
        public void TransactionIdsWrapAfterTheMaximum()
        {
            var generator = new CyclicalTransactionIdGenerator(3);
            var ids = new List<int>();
            for (var n = 0; n < 5; n++)
            {
                ids.Add(generator.GetNextTransactionId());
            }
            // Ids start at 1, reach the maximum of 3, then restart at 1; 0 is never produced.
            Assert.Equal(new[] { 1, 2, 3, 1, 2 }, ids);
        }

        private static List<DeviceResponse> Parse(params string[] lines)
        {
            var responses = new List<DeviceResponse>();
            var parser = new RxParserStateMachine(responses.Add);
            foreach (var line in lines)
            {
                parser.ProcessIncomingLine(line);
            }
            return responses;
        }
    }
}
