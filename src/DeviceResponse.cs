using System.Collections.Generic;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// One reply from the hub: its key/value pairs and every raw line, header and "END" included.
    /// </summary>
    public class DeviceResponse
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public DeviceResponse(int? transactionId)
        {
            TransactionId = transactionId;
            RawPayload = new List<string>();
        }

        public int? TransactionId { get; private set; }

        public List<string> RawPayload { get; private set; }

        public string this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }
    }
}
