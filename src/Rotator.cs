/*
 * Presents a rotator on the shared hub, reading its status and configuration records and sending
 * movement and setting commands through the DeviceBase transaction helpers. Replies reach
 * HandleStatusResponse and HandleConfigurationResponse, which bind each response into a new
 * RotatorStatus or RotatorConfiguration. After sending, each command method calls InvalidateStatus
 * or InvalidateConfiguration. Reading either record first checks its age against its time-to-live,
 * under a separate lock for each record.
 */
namespace Jalrobex.Gemini
{
    public sealed class Rotator : DeviceBase
    {
        private RotatorConfiguration currentConfiguration { get; set; }
        private RotatorStatus currentStatus { get; set; }

        //  objLocks to ensure thread safety
        private readonly object statusLock = new object();
        private readonly object configLock = new object();

        public Rotator(HubController hub, int deviceIndex = 1, string deviceType = "R" )
            : base( hub, deviceType, deviceIndex )
        {
        }


        #region Public Properties

        public int PositionInSteps => CurrentStatus.PositionInSteps;
        public int TargetPositionInSteps => CurrentStatus.TargetPositionInSteps;
        public int PositionInInstPA => CurrentStatus.PositionInInstPA;
        public int TargetPositionInInstPA => CurrentStatus.TargetPositionInInstPA;
        public bool Moving => CurrentStatus.Moving;
        public bool Homing => CurrentStatus.Homing;
        public override bool Homed => CurrentStatus.Homed;
        public bool Connected => hub.IsOpen;

        public RotatorStatus CurrentStatus
        {
            get
            {
                lock( statusLock )
                {
                    if( currentStatus.IsOlderThan( StatusTimeToLive ) )
                        InvalidateStatus();
                }
                return currentStatus;
            }
            set => currentStatus = value;
        }

        public RotatorConfiguration CurrentConfiguration
        {
            get
            {
                lock( configLock )
                {
                    if( currentConfiguration.IsOlderThan( ConfigurationTimeToLive ) )
                        InvalidateConfiguration();
                }
                return currentConfiguration;
            }
            set => currentConfiguration = value;
        }


        #endregion

        /// <summary>
        /// Divides the instrument angle by 1000 to get degrees, adds SkyPAOffset, and wraps the
        /// result into 0 to 360. For example, 350000 with an offset of 20 gives (350 + 20 + 360) %
        /// 360 = 10. The added 360 keeps the result non-negative for offsets down to -360.
        /// </summary>
        public float Position => ((CurrentStatus.PositionInInstPA / 1000.0f) + SkyPAOffset + 360.0f) % 360.0f;

        public float SkyPAOffset { get; set; }

        public override string Nickname => CurrentConfiguration.Nickname;
        public override int MaxPositionInSteps => CurrentConfiguration.MaximumPosition;
        public override bool BacklashCompensationEnabled => CurrentConfiguration.BacklashCompensationEnabled;
        public override int BacklashCompensationSteps => CurrentConfiguration.BacklashCompensationSteps;
        /// <summary>
        /// The flag is inverted on read, and SetDirectionReversed inverts before sending. So a
        /// value passed to SetDirectionReversed reads back unchanged here once a new configuration
        /// has been bound.
        /// </summary>
        public bool DirectionReversed => !CurrentConfiguration.DirectionReversed;

        #region Frame Handlers

        protected override void HandleConfigurationResponse( DeviceTransaction transaction )
        {
            CurrentConfiguration = transaction.Response.BindProperties<RotatorConfiguration>();
        }

        protected override void HandleStatusResponse( DeviceTransaction transaction )
        {
            CurrentStatus = transaction.Response.BindProperties<RotatorStatus>();
        }
        #endregion

        #region Movement

        public void BeginRelativeMove( MoveDirection direction )
        {
            // A forward move at or beyond MaxPositionInSteps, or a reverse move at or below 0,
            // returns without sending anything.
            if( direction == MoveDirection.Forward && PositionInSteps >= MaxPositionInSteps )
                return;

            if( direction == MoveDirection.Reverse && PositionInSteps <= 0 )
                return;

            TransactCommand( Protocol.CmdBeginRelativeMove, (int)direction );
            InvalidateStatus();
        }

        public void MoveToRotator( int targetPosition )
        {
            // Targets outside 0 to 360000 inclusive throw before any command is sent.
            if( targetPosition < 0 || targetPosition > 360000 )
                throw new PositionOutOfRangeException( "targetPosition", targetPosition, MaxPositionInSteps, 0 );

            // A target of 0 is sent as 1, so the command never carries 0.
            if (targetPosition == 0)
                targetPosition = 1;

            TransactCommand( Protocol.CmdMoveAbsoluteRotator, targetPosition );
            // Marks the current record as moving right after sending, before InvalidateStatus
            // runs.
            CurrentStatus.Moving = true;
            InvalidateStatus();
        }

        #endregion

        public void SetHomeAtStartup( bool enable )
        {
            TransactCommand( Protocol.CmdSetHomeAtStartup, enable.AsInteger() );
            InvalidateConfiguration();
        }

        public void SetDirectionReversed( bool reversed )
        {
            reversed = !reversed;
            TransactCommand( Protocol.CmdSetReversed, reversed.AsInteger() );
            InvalidateConfiguration();
        }
    }
}
