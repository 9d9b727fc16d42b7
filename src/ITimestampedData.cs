using NodaTime;

namespace Jalrobex.Gemini
{
    /// <summary>
    /// Provides timestamped data
    /// </summary>
    public interface ITimestampedData
    {
        /// <summary>
        /// Timestamp of most-recently received data
        /// </summary>
        Instant ValidAt { get; }
    }
}
