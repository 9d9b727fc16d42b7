/*
 * Turns a connection string into a serial or TCP endpoint. It tries the serial pattern first and
 * the TCP pattern second, and throws ArgumentException when neither matches.
 */
using System;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Where the hub is reached. A connection string is read back in the form the endpoints'
    /// ToString writes: "COM3:115200,None,8,One" for serial, "127.0.0.1:9760" for TCP.
    /// </summary>
    public abstract class GeminiDeviceEndpoint
    {
        /// <summary>
        /// Example: "COM3:115200,None,8,One" gives port COM3, baud 115200, Parity.None, 8 data bits
        /// and StopBits.One.
        /// </summary>
        private static readonly Regex SerialFormat = new Regex( @"^(?<port>.+):(?<baud>\d+),(?<parity>\w+),(?<bits>\d+),(?<stop>\w+)$" );
        /// <summary>
        /// The host may not contain ':', so a string with several colons does not match here.
        /// </summary>
        private static readonly Regex TcpFormat = new Regex( @"^(?<host>[^:]+):(?<port>\d+)$" );

        public static GeminiDeviceEndpoint FromConnectionString( string connectionString )
        {
            // A null string is treated as empty, and an empty string matches neither pattern, so
            // it reaches the ArgumentException.
            var serial = SerialFormat.Match( connectionString ?? "" );
            if( serial.Success )
            {
                return new SerialDeviceEndpoint( serial.Groups[ "port" ].Value,
                    int.Parse( serial.Groups[ "baud" ].Value ),
                    (Parity) Enum.Parse( typeof( Parity ), serial.Groups[ "parity" ].Value, true ),
                    int.Parse( serial.Groups[ "bits" ].Value ),
                    (StopBits) Enum.Parse( typeof( StopBits ), serial.Groups[ "stop" ].Value, true ) );
            }
            var tcp = TcpFormat.Match( connectionString ?? "" );
            if( tcp.Success )
                return new TcpDeviceEndpoint( tcp.Groups[ "host" ].Value, int.Parse( tcp.Groups[ "port" ].Value ) );
            throw new ArgumentException( "Unrecognised connection string: " + connectionString, nameof( connectionString ) );
        }
    }
}
