/*
 * Adapts System.IO.Ports.SerialPort to the ISerialPort interface, so callers can work with a
 * serial port through that interface. Every ISerialPort member shown is an explicit implementation
 * that forwards straight to the matching SerialPort member on base, with no state, checks or
 * buffering of its own. The only behaviour this class adds is the line terminator set in the
 * constructor, which ReadLine and WriteLine then use.
 */
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Jalrobex.Gemini
{
    public sealed class GeminiSerialPort : SerialPort, ISerialPort
    {
        public GeminiSerialPort()
        {
            // The terminator is a single line feed, so ReadLine returns the text before each LF
            // and WriteLine appends one LF. A device that sends CR LF would leave a trailing CR on
            // each line that is read.
            this.NewLine = "\n";
        }

        /// <summary>
        /// This property hides SerialPort.NewLine and forwards to it, so a value assigned through a
        /// GeminiSerialPort reference is the one that ReadLine and WriteLine use.
        /// </summary>
        public string NewLine { get => base.NewLine; set => base.NewLine = value; }

        /// <summary>
        /// Explicit implementations are reachable only through an ISerialPort reference. Through a
        /// GeminiSerialPort reference the same names resolve directly to the SerialPort members,
        /// with the same effect.
        /// </summary>
        Stream ISerialPort.BaseStream => base.BaseStream;

        /// <summary>
        /// Configuration properties such as this one are plain pass-throughs. Any exception for an
        /// invalid value, or for a change made while the port is open, comes from SerialPort
        /// itself.
        /// </summary>
        int ISerialPort.BaudRate { get => base.BaudRate; set => base.BaudRate = value; }
        bool ISerialPort.BreakState { get => base.BreakState; set => base.BreakState = value; }
        int ISerialPort.BytesToWrite => base.BytesToWrite;
        int ISerialPort.BytesToRead => base.BytesToRead;
        bool ISerialPort.CDHolding => base.CDHolding;
        bool ISerialPort.CtsHolding => base.CtsHolding;
        int ISerialPort.DataBits { get => base.DataBits; set => base.DataBits = value; }

        bool ISerialPort.DiscardNull { get => base.DiscardNull; set => base.DiscardNull = value; }
        bool ISerialPort.DsrHolding => base.DsrHolding;
        bool ISerialPort.DtrEnable { get => base.DtrEnable; set => base.DtrEnable = value; }

        Encoding ISerialPort.Encoding { get => base.Encoding; set => base.Encoding = value; }
        Handshake ISerialPort.Handshake { get => base.Handshake; set => base.Handshake = value; }
        bool ISerialPort.IsOpen => base.IsOpen;
        Parity ISerialPort.Parity { get => base.Parity; set => base.Parity = value; }
        byte ISerialPort.ParityReplace { get => base.ParityReplace; set => base.ParityReplace = value; }
        string ISerialPort.PortName { get => base.PortName; set => base.PortName = value; }
        int ISerialPort.ReadBufferSize { get => base.ReadBufferSize; set => base.ReadBufferSize = value; }
        int ISerialPort.ReadTimeout { get => base.ReadTimeout; set => base.ReadTimeout = value; }
        int ISerialPort.ReceivedBytesThreshold { get => base.ReceivedBytesThreshold; set => base.ReceivedBytesThreshold = value; }
        bool ISerialPort.RtsEnable { get => base.RtsEnable; set => base.RtsEnable = value; }
        StopBits ISerialPort.StopBits { get => base.StopBits; set => base.StopBits = value; }
        int ISerialPort.WriteBufferSize { get => base.WriteBufferSize; set => base.WriteBufferSize = value; }
        int ISerialPort.WriteTimeout { get => base.WriteTimeout; set => base.WriteTimeout = value; }

        IContainer ISerialPort.Container => base.Container;

        void ISerialPort.Close()
        {
            base.Close();
        }

        void ISerialPort.DiscardInBuffer()
        {
            base.DiscardInBuffer();
        }

        void ISerialPort.DiscardOutBuffer()
        {
            base.DiscardOutBuffer();
        }

        void ISerialPort.Open()
        {
            base.Open();
        }

        int ISerialPort.Read(byte[] buffer, int offset, int count)
        {
            return base.Read(buffer, offset, count);
        }

        int ISerialPort.ReadChar()
        {
            return base.ReadChar();
        }

        int ISerialPort.Read(char[] buffer, int offset, int count)
        {
            return base.Read(buffer, offset, count);
        }

        int ISerialPort.ReadByte()
        {
            return base.ReadByte();
        }

        string ISerialPort.ReadExisting()
        {
            return base.ReadExisting();
        }

        /// <summary>
        /// ReadLine blocks until the NewLine terminator arrives or ReadTimeout expires; on a
        /// timeout SerialPort throws TimeoutException. The returned text does not include the
        /// terminator.
        /// </summary>
        string ISerialPort.ReadLine()
        {
            return base.ReadLine();
        }

        string ISerialPort.ReadTo(string value)
        {
            return base.ReadTo(value);
        }

        void ISerialPort.Write(string text)
        {
            base.Write(text);
        }

        void ISerialPort.Write(char[] buffer, int offset, int count)
        {
            base.Write(buffer, offset, count);
        }

        void ISerialPort.Write(byte[] buffer, int offset, int count)
        {
            base.Write(buffer, offset, count);
        }

        void ISerialPort.WriteLine(string text)
        {
            base.WriteLine(text);
        }

        /// <summary>
        /// The event accessors attach and detach handlers on SerialPort's own events, so SerialPort
        /// raises a handler added through the interface. Removing it later needs the same delegate
        /// instance.
        /// </summary>
        event SerialErrorReceivedEventHandler ISerialPort.ErrorReceived
        {
            add { base.ErrorReceived += value; }
            remove { base.ErrorReceived -= value; }
        }

        event SerialPinChangedEventHandler ISerialPort.PinChanged
        {
            add { base.PinChanged += value; }
            remove { base.PinChanged -= value; }
        }

        event SerialDataReceivedEventHandler ISerialPort.DataReceived
        {
            add { base.DataReceived += value; }
            remove { base.DataReceived -= value; }
        }

        /// <summary>
        /// Forwards to the remoting lifetime query that SerialPort inherits from its base classes.
        /// </summary>
        object ISerialPort.GetLifetimeService()
        {
            return base.GetLifetimeService();
        }
    }
}
