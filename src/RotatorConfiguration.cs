namespace Jalrobex.Gemini
{
    /// <summary>
    /// Rotator settings that are not 
    /// normally changed as part of normal operation
    /// </summary>
    public sealed class RotatorConfiguration : TimeStampedDataRecord
    {
        /// <summary>
        /// The public constructor stamps the record with the current clock time. Values are then
        /// filled in through the internal setters, keyed by the protocol names on each property.
        /// </summary>
        public RotatorConfiguration()
        {
        }

        /// <summary>
        /// Takes the instant the reply was received, so the age reflects the device reading and not
        /// the time the object was built.
        /// </summary>
        internal RotatorConfiguration(NodaTime.Instant timestamp)
            : base(timestamp)
        {
        }

        /// <summary>
        /// Device name
        /// </summary>
        [GeminiProtocolKeyName("Nickname")]
        public string Nickname { get; internal set; }

        /// <summary>
        /// Maximum Number of steps
        /// </summary>
        [GeminiProtocolKeyName("MaxSteps")]
        public int MaximumPosition { get; internal set; }

        /// <summary>
        /// Set to true if backlash compensation is enabled
        /// </summary>
        [GeminiProtocolKeyName("BLCompOn")]
        public bool BacklashCompensationEnabled { get; internal set; }

        /// <summary>
        /// Backlash compensation steps
        /// </summary>
        [GeminiProtocolKeyName("BLCSteps")]
        public int BacklashCompensationSteps { get; internal set; }

        /// <summary>
        /// Sky Position Angle Offset
        /// </summary>
        [GeminiProtocolKeyName("SkyPAOff")]
        public int SkyPositionAngleOffsetSteps { get; internal set; }

        /// <summary>
        /// If true, the rotator will automatically move to the home position at power-up
        /// </summary>
        [GeminiProtocolKeyName("HOnStart")]
        public bool HomeAtStartup { get; internal set; }

        /// <summary>
        /// If true, the rotator directions are reversed
        /// </summary>
        [GeminiProtocolKeyName("iReverse")]
        public bool DirectionReversed { get; internal set; }

        /// <summary>
        /// Maximum Motor speed
        /// </summary>
        [GeminiProtocolKeyName("MaxSpeed")]
        public int MaxStepsPerSecond { get; internal set; }
    }
}
