/*
 * Holds the hub's GETCFG configuration reply, which HubController binds and caches for 3 seconds.
 * Each attribute names the reply key for its property, and the private setters make the record
 * read-only to callers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using NodaTime;

namespace Jalrobex.Gemini
{
    public sealed class HubInfo : TimeStampedDataRecord
    {
        /// <summary>
        /// HubController.HasSerialNumberSupport parses this as a Version; 1.3.0 or later enables
        /// serial number reads.
        /// </summary>
        [GeminiProtocolKeyName(@"Firmware")]
        public string FirmwareVersion { get; private set; }

        [GeminiProtocolKeyName(@"Is Sleeping")]
        public bool IsSleeping { get; private set; }

        /// <summary>
        /// SetLedBrightness accepts 0 to 100 and then clears the cached record, so this value is
        /// read again from the hub.
        /// </summary>
        [GeminiProtocolKeyName(@"LEDBrite")]
        public int LedBrightness { get; private set; }
        
        [GeminiProtocolKeyName(@"Wired IP")]
        public string WiredEthernetAddress { get; private set; }

        [GeminiProtocolKeyName(@"WiFi Mod")]
        public bool WiFiInstalled { get; private set; }

        [GeminiProtocolKeyName(@"WiFiConn")]
        public bool WiFiConnected { get; private set; }

        [GeminiProtocolKeyName(@"WiFiFVer")]
        public string WiFiFirmwareVersion { get; private set; }

        [GeminiProtocolKeyName(@"WiFiFVOk")]
        public bool WiFiFirmwareCompatible { get; private set; }

        [GeminiProtocolKeyName(@"WiFiSSID")]
        public string WiFiServiceSetIdentifier { get; private set; }

        [GeminiProtocolKeyName(@"WiFiAddr")]
        public string WiFiEthernetAddress { get; private set; }

        [GeminiProtocolKeyName(@"WiFiSecM")]
        public string WiFiSecurityMode { get; private set; }

        [GeminiProtocolKeyName(@"WiFiSecK")]
        public string WiFiSecurityKey { get; private set; }

        [GeminiProtocolKeyName(@"WiFi WEP Key Index")]
        public int WiFiKeyIndex { get; private set; }
    }
}
