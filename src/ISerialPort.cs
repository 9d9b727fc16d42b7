/*
 * Declares SerialPort's own member names and signatures for the port operations a serial channel
 * works through, so that channel depends on this interface rather than on SerialPort itself.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// The members of SerialPort that SerialCommunicationChannel may use, so a substitute port can
    /// stand in for GeminiSerialPort.
    /// </summary>
    public interface ISerialPort : IDisposable
    {
        /// <summary>
        /// In SerialPort, bytes written to BaseStream skip the Encoding conversion that the string
        /// Write methods apply.
        /// </summary>
        Stream BaseStream { get; }
        int BaudRate { get; set; }
        bool BreakState { get; set; }
        int BytesToWrite { get; }
        int BytesToRead { get; }
        bool CDHolding { get; }
        bool CtsHolding { get; }
        int DataBits { get; set; }
        bool DiscardNull { get; set; }
        bool DsrHolding { get; }
        bool DtrEnable { get; set; }
        Encoding Encoding { get; set; }
        Handshake Handshake { get; set; }
        bool IsOpen { get; }
        Parity Parity { get; set; }
        byte ParityReplace { get; set; }
        string PortName { get; set; }
        int ReadBufferSize { get; set; }
        int ReadTimeout { get; set; }
        /// <summary>
        /// In SerialPort, DataReceived fires only once at least this many bytes are waiting; the
        /// default is 1.
        /// </summary>
        int ReceivedBytesThreshold { get; set; }
        bool RtsEnable { get; set; }
        StopBits StopBits { get; set; }
        int WriteBufferSize { get; set; }
        int WriteTimeout { get; set; }
        IContainer Container { get; }

        void Close();
        void DiscardInBuffer();
        void DiscardOutBuffer();
        void Open();
        int Read(byte[] buffer, int offset, int count);
        int ReadChar();
        int Read(char[] buffer, int offset, int count);
        int ReadByte();
        string ReadExisting();
        /// <summary>
        /// SerialPort's ReadLine and ReadTo block until the terminator arrives, and throw
        /// TimeoutException once ReadTimeout elapses. NewLine is not declared in this interface, so
        /// ReadLine's terminator cannot be set through it.
        /// </summary>
        string ReadLine();
        string ReadTo(string value);
        void Write(string text);
        void Write(char[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count);
        void WriteLine(string text);

        event SerialErrorReceivedEventHandler ErrorReceived;
        event SerialPinChangedEventHandler PinChanged;
        /// <summary>
        /// SerialPort raises these events on a secondary thread, not on the thread that opened the
        /// port.
        /// </summary>
        event SerialDataReceivedEventHandler DataReceived;

        /// <summary>
        /// GetLifetimeService and Container come from SerialPort's base classes, MarshalByRefObject
        /// and Component.
        /// </summary>
        object GetLifetimeService();
    }
}
