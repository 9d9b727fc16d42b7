/*
 * Holds one WiFi scan entry bound from a GETNET reply. HubController keeps it until
 * PerformWiFiScan or AdvanceScanBuffer clears it.
 */
using System;
using NodaTime;

namespace Jalrobex.Gemini
{
    public sealed class HubWiFiScan : TimeStampedDataRecord
    {
        /// <summary>
        /// This key contains two internal spaces. The parser trims only the ends of a key, so those
        /// spaces stay in the key it stores.
        /// </summary>
        [GeminiProtocolKeyName(@"Scan  ID")]
        public int ScanID { get; private set; }

        [GeminiProtocolKeyName(@"SC Index")]
        public int ScanIndex { get; private set; }

        [GeminiProtocolKeyName(@"NetCount")]
        public int ScanCount { get; private set; }

        [GeminiProtocolKeyName(@"ScanSSID")]
        public string ScanSSID { get; private set; }

        [GeminiProtocolKeyName(@"Sec Mode")]
        public int SecurityMode { get; private set; }

        [GeminiProtocolKeyName(@"Net Type")]
        public int NetworkType { get; private set; }

        [GeminiProtocolKeyName(@"Sig  Str")]
        public int SignalStrength { get; private set; }
        
        [GeminiProtocolKeyName(@"LoadDone")]
        public int LoadDone { get; private set; }
    }
}
