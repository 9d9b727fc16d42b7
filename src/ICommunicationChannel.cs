/*
 * Disposable channel that opens, closes, sends strings and raises an event when data arrives.
 */
using System;

namespace Jalrobex.Gemini
{
    public interface ICommunicationChannel : IDisposable
    {
        void Open();
        void Close();
        void Send(string txData);
        event EventHandler<DataReceivedEventArgs> DataReceived;
        bool IsOpen { get; }
    }
}
