// In-house framework: Unix timestamps in milliseconds to dates.
using System;

namespace quarefen.utils
{
    public static class DateTimeHelper
    {
        /// <summary>The timestamp as a UTC date.</summary>
        public static DateTime TimestampMillisecondsToDateTime(long timestamp) =>
            DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime;

        /// <summary>The timestamp as a date in the device's time zone.</summary>
        public static DateTime TimestampMillisecondsToLocaDateTime(long timestamp) =>
            DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime;
    }
}
