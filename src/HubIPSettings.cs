/*
 * Holds the hub's wired network settings from a GETHIP reply, which HubController binds onto this
 * record and caches for 4 seconds. Each attribute names the reply key for its property. The
 * setters are private, so callers cannot change a record once it is built.
 */
using NodaTime;

namespace Jalrobex.Gemini
{
    public sealed class HubIPSettings : TimeStampedDataRecord
    {
        [GeminiProtocolKeyName(@"IP")]
        public string CurrentIP { get; private set; }

        [GeminiProtocolKeyName(@"Mask")]
        public string CurrentMask { get; private set; }
        
        [GeminiProtocolKeyName(@"Gateway")]
        public string CurrentGateway { get; private set; }

        [GeminiProtocolKeyName(@"PNS")]
        public string PrimaryDNS { get; private set; }

        [GeminiProtocolKeyName(@"SNS")]
        public string SecondaryDNS { get; private set; }

        [GeminiProtocolKeyName(@"Def. IP")]
        public string CurrentDefaultIP { get; private set; }

        [GeminiProtocolKeyName(@"Def. Mask")]
        public string CurrentDefaultMask { get; private set; }
        
        [GeminiProtocolKeyName(@"DHCP")]
        public bool CurrentDHCP { get; private set; }

        [GeminiProtocolKeyName(@"NetBIOS")]
        public string CurrentNetBIOSName { get; private set; }
        
        [GeminiProtocolKeyName(@"MAC")]
        public string CurrentMACAddress { get; private set; }
    }
}
