using NodaTime;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// A device attached to the hub. Replies addressed to it are claimed from the hub's
    /// TransactionCompleted event and handed to the status and configuration handlers.
    /// </summary>
    public abstract class DeviceBase
    {
        protected readonly HubController hub;
        private readonly DeviceIdentifier deviceId;

        protected DeviceBase( HubController hub, string deviceType, int deviceIndex )
        {
            this.hub = hub;
            deviceId = new DeviceIdentifier( deviceType, deviceIndex );
            hub.TransactionCompleted += HandleTransactionCompleted;
        }

        protected Duration StatusTimeToLive { get; } = Duration.FromSeconds( 1 );
        protected Duration ConfigurationTimeToLive { get; } = Duration.FromSeconds( 3 );

        public abstract bool Homed { get; }
        public abstract string Nickname { get; }
        public abstract int MaxPositionInSteps { get; }
        public abstract bool BacklashCompensationEnabled { get; }
        public abstract int BacklashCompensationSteps { get; }

        protected abstract void HandleStatusResponse( DeviceTransaction transaction );
        protected abstract void HandleConfigurationResponse( DeviceTransaction transaction );

        protected DeviceTransaction TransactCommand( string verb, object payload = null )
        {
            return hub.SendAndWaitForResponse( deviceId, verb, payload );
        }

        /// <summary>
        /// Reads the status again; the handler has stored it when this returns.
        /// </summary>
        protected void InvalidateStatus()
        {
            TransactCommand( Protocol.CmdGetStatus );
        }

        /// <summary>
        /// Reads the configuration again; the handler has stored it when this returns.
        /// </summary>
        protected void InvalidateConfiguration()
        {
            TransactCommand( Protocol.CmdGetConfiguration );
        }

        private void HandleTransactionCompleted( object sender, TransactionCompletedEventArgs e )
        {
            var target = e.Transaction.TargetDevice;
            if( target.Class != deviceId.Class || target.Number != deviceId.Number )
                return;
            e.Handled = true;
            if( e.Transaction.IsError )
                return;
            switch( e.Transaction.CommandVerb )
            {
                case Protocol.CmdGetStatus:
                    HandleStatusResponse( e.Transaction );
                    break;
                case Protocol.CmdGetConfiguration:
                    HandleConfigurationResponse( e.Transaction );
                    break;
            }
        }
    }
}
