using System;
using System.Collections.Generic;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Carries the complete lines a communication channel received.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(IEnumerable<string> receivedData)
        {
            ReceivedData = receivedData;
        }

        public IEnumerable<string> ReceivedData { get; private set; }
    }
}
