/*
 * Hands out one shared HubController per connection string and closes it when the last user lets
 * go. GetHubController builds a serial or TCP channel from the parsed endpoint, opens the
 * controller on first use, and counts every call. ReleaseHubController counts down and, at zero,
 * closes and drops the controller, so a later Get opens a fresh one. Every Get must be paired with
 * exactly one Release.
 */
using System;

namespace Jalrobex.Gemini
{
    internal class ReferenceCountedHubControllerFactory
    {
        private readonly object threadSafety = new object();
        private readonly string connectionString;
        private readonly ITransactionIdGenerator tidGenerator;
        private volatile HubController controller;
        private volatile int referenceCount;

        internal ReferenceCountedHubControllerFactory( string connectionString, ITransactionIdGenerator tidGenerator = null )
        {
            lock( threadSafety )
            {
                this.connectionString = connectionString;
                this.tidGenerator = tidGenerator ?? new CyclicalTransactionIdGenerator( 99 );
                referenceCount = 0;
            }
        }

        internal HubController GetHubController()
        {
            if( string.IsNullOrEmpty( connectionString ) || tidGenerator == null )
                throw new ASCOM.InvalidOperationException( "Can't create a hub instance without a valid connection string and transaction ID generator" );

            lock( threadSafety )
            {
                // Creation and Open happen under the lock, so concurrent first callers share one
                // connection; a controller that failed to open is not kept.
                if( controller == null )
                {
                    var channel = CreateCommunicationChannel( connectionString );
                    var opened = new HubController( channel, tidGenerator );
                    opened.Open();
                    controller = opened;
                }

                referenceCount++;

                return controller;
            }
        }

        private ICommunicationChannel CreateCommunicationChannel( string connectionString )
        {
            if( string.IsNullOrEmpty( connectionString ) )
                throw new ArgumentNullException( "connectionString" );

            var endpoint = GeminiDeviceEndpoint.FromConnectionString( connectionString );
            // A serial endpoint gets a SerialCommunicationChannel. Every other endpoint goes to
            // TcpCommunicationChannel, whose constructor throws ArgumentException unless the
            // endpoint is a TcpDeviceEndpoint.
            if( endpoint is SerialDeviceEndpoint )
                return new SerialCommunicationChannel( endpoint, new GeminiSerialPort() );
            return new TcpCommunicationChannel( endpoint );
        }

        internal bool ReleaseHubController()
        {
            if( referenceCount < 1 )
                throw new ASCOM.InvalidOperationException( "Can't release the hub controller when there are no instances" );

            lock( threadSafety )
            {
                // Returns true only on the release that closed the controller. After two Gets, the
                // first Release returns false and the second closes the controller and returns
                // true.
                if( --referenceCount == 0 )
                {
                    controller.Close();
                    controller = null;
                }
                return referenceCount == 0;
            }
        }
    }
}
