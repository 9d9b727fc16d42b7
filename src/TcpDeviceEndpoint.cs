/*
 * Host name and port of a hub reached over TCP, both fixed after construction.
 */
namespace Jalrobex.Gemini
{
    public class TcpDeviceEndpoint : GeminiDeviceEndpoint
    {
        public TcpDeviceEndpoint( string host, int port )
        {
            HostName = host;
            Port = port;
        }

        public int Port { get; private set; }
        public string HostName { get; private set; }

        public override string ToString()
        {
            // Renders as HostName:Port.
            return string.Format( "{0}:{1}", HostName, Port );
        }
    }
}
