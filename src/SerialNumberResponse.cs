/*
 * A record whose integer SerialNumber is tagged with the "Serial Number" key.
 */
namespace Jalrobex.Gemini
{
    public sealed class SerialNumberResponse : TimeStampedDataRecord
    {
        [GeminiProtocolKeyName( Protocol.KeyGetSerialNumber )]
        public int SerialNumber { get; private set; }
    }
}
