/*
 * Carries hub traffic over an IPv4 TCP socket, sending ASCII text and raising DataReceived with
 * the lines found in each received block. Open connects and starts one asynchronous receive. Each
 * completion in OnDataReceived raises the event and queues the next receive, so one read is
 * outstanding at a time while the channel is open. Send reconnects first when the socket is no
 * longer connected. Close clears IsOpen first, which makes a pending completion return without
 * reading or queuing another receive.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using ASCOM.Common;

namespace Jalrobex.Gemini
{
    public class TcpCommunicationChannel : ICommunicationChannel
    {
        internal Socket Socket;
        internal TcpDeviceEndpoint endpoint;
        private bool disposed;
        /// <summary>
        /// Any of the three endings splits a line and empty pieces are dropped, so "A\r\nB\n"
        /// yields ["A", "B"].
        /// </summary>
        static readonly string[] LineEndings = new []{ "\r\n", "\r", "\n" };

        #region ReceiveStateObject

        /// <summary>
        /// State passed through BeginReceive to the callback: a 1024-byte buffer and the socket the
        /// read was issued on.
        /// </summary>
        internal class ReceiveStateObject
        {
            public const int RxBufferSize = 1024;
            public byte[] buffer = new byte[ RxBufferSize ];
            public Socket rxSocket;
            public StringBuilder sb = new StringBuilder();
        }

        #endregion

        public TcpCommunicationChannel( GeminiDeviceEndpoint deviceEndpoint )
        {
            if( !( deviceEndpoint is TcpDeviceEndpoint ) )
                throw new ArgumentException( "Expected a TcpDeviceEndpoint" );
            endpoint = deviceEndpoint as TcpDeviceEndpoint;
        }

        //  Socket Connection Routines
        public void Open()
        {
            try
            {

                Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                Socket.Connect(endpoint.HostName, endpoint.Port );
            }
            catch (Exception ex)
            {
                InternalLogger.LogMessage(ex);
                throw;
            }
            // IsOpen becomes true only after Connect returns. A failed connect is logged and
            // rethrown with IsOpen unchanged.
            IsOpen = true;
            BeginReceive();
        }

        public void Close()
        {
            IsOpen = false;
            if( Socket != null )
                Socket.Close( 5 );
            Socket = null;
        }

        public bool IsOpen { get; private set; }

        public virtual void Send( string txData )
        {
            // A socket that is no longer Connected is closed and reopened before the bytes are
            // written. Open rethrows on failure, so a failed reconnect escapes from Send.
            if( !Socket.Connected )
            {
                InternalLogger.LogMessage("Detected dropped socket, attempting to reconnect", TraceLevel.Warning);
                IsOpen = false;
                Close();
                Open();
                if( !IsOpen )
                    throw new Exception("Failed to reconnect to the underlying socket");
            }

            var sndBuff = Encoding.ASCII.GetBytes( txData );

            Socket.Send( sndBuff );
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        private void BeginReceive()
        {
            var rsp = new ReceiveStateObject();  // State Packet
            rsp.rxSocket = Socket;
            Socket.BeginReceive(rsp.buffer, 0, ReceiveStateObject.RxBufferSize, 0, OnDataReceived, rsp);
        }

        private void OnDataReceived(IAsyncResult asyncResult)
        {
            if( !IsOpen )
                return;

            var rsp = asyncResult.AsyncState as ReceiveStateObject;
            try
            {
                int bytesReceived = rsp.rxSocket.EndReceive( asyncResult );
                if( bytesReceived > 0 )
                {
                    var args = new DataReceivedEventArgs( Encoding.ASCII.GetString( rsp.buffer, 0, bytesReceived ).ToCollectionOfLines( LineEndings ) );
                    var handler = DataReceived;
                    if( handler != null )
                        handler( this, args );

                    rsp = new ReceiveStateObject();         // Don't leave old bytes around
                    rsp.rxSocket = Socket;
                }
                else
                {
                    // The hub closed the connection: no receive follows, and the shut down socket
                    // is no longer Connected, so the next Send opens a new connection.
                    IsOpen = false;
                    rsp.rxSocket.Shutdown( SocketShutdown.Both );
                }
            }
            catch( SocketException ex )
            {
                InternalLogger.LogMessage( ex.ToString(), TraceLevel.Error );
            }
            catch( ObjectDisposedException ex )
            {
                // A disposed socket ends the receive loop, and clearing Socket and IsOpen stops
                // the finally block from queuing another read.
                InternalLogger.LogMessage( "Receive stopping because the socket was disposed\n" + ex.Message, TraceLevel.Error );
                Socket = null;
                IsOpen = false;
            }
            finally
            {
                // The next receive is queued only while the channel is open and has a socket. A
                // SocketException raised here is logged, and the loop stops.
                if(IsOpen && Socket != null)
                {
                    try
                    {
                        BeginReceive();
                    }
                    catch(SocketException se)
                    {
                        InternalLogger.LogMessage("Socket exception when calling BeginReceive(), the socket may be dead.\n" + se, TraceLevel.Error);
                    }
                }
            }
        }

        public override string ToString()
        {
            return string.Format( "IsOpen: {0}, Endpoint: {1}", IsOpen, endpoint );
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        private void Dispose( bool disposing )
        {
            if( !disposed )
            {
                if( disposing )
                {
                    Close();
                }
                disposed = true;
            }
        }

        ~TcpCommunicationChannel()
        {
            Dispose( false );
        }

        #endregion
    }
}
