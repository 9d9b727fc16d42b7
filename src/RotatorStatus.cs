namespace Jalrobex.Gemini
{
    /// <summary>
    /// Rotator status
    /// </summary>
    public sealed class RotatorStatus : TimeStampedDataRecord
    {
        /// <summary>
        /// Stamped with the current clock time; the fields keep their defaults until set
        /// internally.
        /// </summary>
        public RotatorStatus()
        {
        }

        /// <summary>
        /// The timestamp should be the time of the device reply, because staleness checks measure
        /// against it.
        /// </summary>
        internal RotatorStatus(NodaTime.Instant timestamp)
            : base(timestamp)
        {
        }

        /// <summary>
        /// Rotator position in steps
        /// </summary>
        [GeminiProtocolKeyName("CurrStep")]
        public int PositionInSteps { get; internal set; }

        /// <summary>
        /// Rotator target position
        /// </summary>
        [GeminiProtocolKeyName("TargStep")]
        public int TargetPositionInSteps { get; internal set; }

        /// <summary>
        /// Instrument Position Angle
        /// </summary>
        [GeminiProtocolKeyName("CurentPA")]
        public int PositionInInstPA { get; internal set; }

        /// <summary>
        /// Instrument target Position
        /// </summary>
        [GeminiProtocolKeyName("TargetPA")]
        public int TargetPositionInInstPA { get; internal set; }

        /// <summary>
        /// True if the rotator is moving
        /// </summary>
        [GeminiProtocolKeyName("IsMoving")]
        public bool Moving { get; internal set; }

        /// <summary>
        /// True if the rotator is homing
        /// </summary>
        [GeminiProtocolKeyName("IsHoming")]
        public bool Homing { get; internal set; }

        /// <summary>
        /// True if the rotator is homed
        /// </summary>
        [GeminiProtocolKeyName("Is Homed")]
        public bool Homed { get; internal set; }
    }
}
