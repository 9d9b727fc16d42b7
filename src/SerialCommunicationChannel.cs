/*
 * Carries hub traffic over a serial port and turns the incoming character stream into whole lines
 * for the DataReceived event. Open applies the endpoint's settings, writes a status probe and
 * reads whatever arrives within 200 ms. It refuses the port if nothing comes back or if the reply
 * is the unknown-command error, and only after that does it subscribe to the port's DataReceived.
 * Incoming chunks pass through ProcessReceivedData, which keeps any unterminated tail in
 * ReceiveBuffer between calls.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using ASCOM.Common;

namespace Jalrobex.Gemini
{
    public class SerialCommunicationChannel : ICommunicationChannel
    {
        private const string LineTerminatorValue = "\n";
        internal readonly SerialDeviceEndpoint endpoint;
        private bool disposed;
        internal readonly StringBuilder ReceiveBuffer = new StringBuilder();
        /// <summary>
        /// With no port given, a new GeminiSerialPort is used. An endpoint that is not a
        /// SerialDeviceEndpoint throws ArgumentException.
        /// </summary>
        public SerialCommunicationChannel( GeminiDeviceEndpoint deviceEndpoint, ISerialPort port = null )
        {
            Port = port ?? new GeminiSerialPort();
            if( ! ( deviceEndpoint is SerialDeviceEndpoint ) )
                throw new ArgumentException( "Expected a SerialDeviceEndpoint" );
            endpoint = deviceEndpoint as SerialDeviceEndpoint;
        }

        public ISerialPort Port { get; private set; }

        public void Open()
        {
            Port.PortName = endpoint.PortName;
            Port.BaudRate = endpoint.BaudRate;
            Port.Parity = endpoint.Parity;
            Port.DataBits = endpoint.DataBits;
            Port.StopBits = endpoint.StopBits;
            Port.Open();
            IsOpen = Port.IsOpen;

            if( Port.IsOpen )
            {
                Port.Write( "<F123GETSTA>" );
                Thread.Sleep( 200 );
                string data = Port.ReadExisting();

                // If there is no reply at all, the port is closed and an exception is thrown,
                // leaving IsOpen false.
                if( data == null || data == "" )
                {
                    IsOpen = false;
                    Port.Close();
                    throw new Exception( "Unable to connect to serial port: " + endpoint.PortName );
                }

                if( data.Contains( "ER=3 Unknown Command Received" ) )     // FocusLynx gracefully errors out with this
                {
                    IsOpen = false;
                    Port.Close();
                    throw new Exception( "Detected a FocusLynx while connecting to port: " + endpoint.PortName );
                }
            }

            // Because the handler is attached after the probe, the probe's reply is consumed by
            // the ReadExisting above and never reaches ProcessReceivedData.
            Port.DataReceived += HandleSerialDataReceivedEvent;
        }

        public void Close()
        {
            IsOpen = false;

            Port.DataReceived -= HandleSerialDataReceivedEvent;
            Port.Close();
        }

        public virtual void Send( string txData )
        {
            Port.Write( txData );
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        public bool IsOpen { get; private set; }

        public override string ToString()
        {
            return string.Format( "IsOpen: {0}, Endpoint: {1}", IsOpen, endpoint );
        }



        private void HandleSerialDataReceivedEvent( object sender, SerialDataReceivedEventArgs e )
        {
            // Character data is read and split into lines, Eof is ignored, and any other event
            // type throws ArgumentOutOfRangeException.
            switch( e.EventType )
            {
                case SerialData.Chars:
                    var data = Port.ReadExisting();
                    if( string.IsNullOrEmpty( data ) )
                        return;
                    ProcessReceivedData( data );
                    break;
                case SerialData.Eof:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Splits a chunk on "\n", joins its first piece to the buffered tail, and raises all
        /// completed lines in one event. Example: with "ab" buffered and "cd\nef\n" received, the
        /// pieces are "cd", "ef" and "". "cd" is appended, giving "abcd". "ef" flushes "abcd" and
        /// starts a new buffer. The empty piece flushes "ef". So ["abcd", "ef"] is raised and
        /// nothing stays buffered. A chunk such as "x\ny" leaves "y" waiting, and empty lines are
        /// never emitted.
        /// </summary>
        private void ProcessReceivedData( string receivedData )
        {
            if( !receivedData.Contains( LineTerminatorValue ) )
            {
                ReceiveBuffer.Append( receivedData );
                return;
            }

            var messages = receivedData.Split( new []{ LineTerminatorValue }, StringSplitOptions.None );
            var linesToSend = new List<string>( messages.Length );

            var first = true;
            foreach( var message in messages )
            {
                if( string.IsNullOrEmpty( message ) && ReceiveBuffer.Length > 0 )      
                {
                    linesToSend.Add( ReceiveBuffer.ToString() );
                    ReceiveBuffer.Length = 0;  // Same as .Clear() but older .NET frameworks don't have .Clear()
                }
                else
                {
                    if( !first && ReceiveBuffer.Length > 0 )
                    {
                        linesToSend.Add( ReceiveBuffer.ToString() );
                        ReceiveBuffer.Length = 0;  // Same as .Clear() but older .NET frameworks don't have .Clear()
                    }
                    ReceiveBuffer.Append( message );
                }

                first = false;
            }

            if( linesToSend.Any() )
                OnDataReceived( linesToSend );
        }

        private void OnDataReceived(IEnumerable<string> linesToSend)
        {
            var args = new DataReceivedEventArgs(linesToSend);
            var handler = DataReceived;
            if (handler != null)
                handler(this, args);
        }
        #region IDisposable Support

        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// The finalizer passes false and leaves the port alone. The disposed flag makes repeated
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if (!disposed)
            {
                if ( disposing && Port != null )
                {
                    if( Port.IsOpen )
                        Port.Close();

                    Port.Dispose();
                }

                disposed = true;
            }
        }

        ~SerialCommunicationChannel()
        {
            Dispose( false );
        }

        #endregion
    }
}
