/*
 * Reports whether a timestamped record has expired, measured against the system clock.
 */
using NodaTime;

namespace Jalrobex.Gemini
{
    public static class TimestampedDataExtensions
    {
        public static bool IsOlderThan(this ITimestampedData record, Duration timeToLive)
        {
            // A null record counts as expired.
            if (record == null){
                return true;
            }

            // Strictly greater, so a record whose age equals timeToLive is not yet expired.
            return SystemClock.Instance.GetCurrentInstant() - record.ValidAt > timeToLive;
        }
    }
}
