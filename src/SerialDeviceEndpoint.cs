/*
 * Describes a serial connection as a port name plus line settings, which default to 115200 baud,
 * no parity, 8 data bits and one stop bit, and are fixed after construction.
 */
using System.IO.Ports;

namespace Jalrobex.Gemini
{
    public class SerialDeviceEndpoint : GeminiDeviceEndpoint
    {
        public SerialDeviceEndpoint( string portName, int baudRate = 115200, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One )
        {
            PortName = portName;
            BaudRate = baudRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
        }

        public string PortName { get; private set; }
        public int BaudRate { get; private set; }
        public Parity Parity { get; private set; }
        public int DataBits { get; private set; }
        public StopBits StopBits { get; private set; }

        public override string ToString()
        {
            // Renders as name:baud,parity,bits,stop, for example "COM3:115200,None,8,One" with the
            // defaults.
            return string.Format( "{0}:{1},{2},{3},{4}", PortName, BaudRate, Parity, DataBits, StopBits );
        }
    }
}
