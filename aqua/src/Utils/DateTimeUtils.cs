using System;

namespace aqua.Utils
{
    public static class DateTimeUtils
    {
        /// <summary>
        /// The time without seconds and fractions of a second (same Kind).
        /// </summary>
        public static DateTime TruncateToMinute(DateTime _dateTime)
        {
            return new DateTime(_dateTime.Ticks - _dateTime.Ticks % TimeSpan.TicksPerMinute, _dateTime.Kind);
        }
    }
}
