using NodaTime;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Base class for any kind of record that contains a received timestamp
    /// </summary>
    public class TimeStampedDataRecord : ITimestampedData
    {
        /// <summary>
        /// Defaults to the current time from the system clock.
        /// </summary>
        public TimeStampedDataRecord()
        {
            ValidAt = SystemClock.Instance.GetCurrentInstant();
        }

        /// <summary>
        /// Lets subclasses keep the receive time of the data.
        /// </summary>
        protected TimeStampedDataRecord(Instant timestamp)
        {
            ValidAt = timestamp;
        }

        /// <summary>
        /// Set only at construction and never changes afterwards.
        /// </summary>
        public Instant ValidAt { get; private set; }
    }
}
