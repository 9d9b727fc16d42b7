namespace Jalrobex.Gemini
{
    /// <summary>
    /// Holds the WiFi interface's current and default network settings, each property tagged by
    /// GeminiProtocolKeyName with its payload key and set only privately.
    /// </summary>
    public sealed class WiFiIPSettings : TimeStampedDataRecord
    {
        [GeminiProtocolKeyName( Protocol.KeyCurrentIP )]
        public string CurrentIP { get; private set; }

        [GeminiProtocolKeyName( Protocol.KeyCurrentMask )]
        public string CurrentMask { get; private set; }

        [GeminiProtocolKeyName( Protocol.KeyCurrentGateway )]
        public string CurrentGateway { get; private set; }

        [GeminiProtocolKeyName( Protocol.KeyCurrentPDNS )]
        public string PrimaryDNS { get; private set; }

        [GeminiProtocolKeyName( Protocol.KeyCurrentSDNS )]
        public string SecondaryDNS { get; private set; }

        [GeminiProtocolKeyName( Protocol.KeyCurrentDefaultIP )]
        public string CurrentDefaultIP { get; private set; }

        [GeminiProtocolKeyName( Protocol.KeyCurrentDefaultMask )]
        public string CurrentDefaultMask { get; private set; }

        /// <summary>
        /// CurrentDHCP and InConfigurationMode are bool, while every other property, addresses
        /// included, is kept as text.
        /// </summary>
        [GeminiProtocolKeyName( Protocol.KeyCurrentDHCP )]
        public bool CurrentDHCP { get; private set; }

        [GeminiProtocolKeyName( Protocol.KeyCurrentNetBIOSName )]
        public string CurrentNetBIOSName { get; private set; }

        [GeminiProtocolKeyName( Protocol.KeyCurrentMACAddress )]
        public string CurrentMACAddress { get; private set; }

        /// <summary>
        /// Only current and default values are held here. The pending-setting keys in Protocol,
        /// such as "New IP", have no property in this record.
        /// </summary>
        [GeminiProtocolKeyName( Protocol.KeyConfigMode )]
        public bool InConfigurationMode { get; private set; }
    }
}
