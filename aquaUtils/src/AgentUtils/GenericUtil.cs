/*
 * Converts Unix timestamps in seconds to and from DateTime values, and parses strings into int,
 * long or bool with fallbacks instead of exceptions. Numeric parsers log and return -1 on failure.
 * The bool parser returns false on failure.
 */
using log4net;

namespace aqua.Utils.AgentUtils
{
    using System;
    using System.Net.Security;

    public class GenericUtil
    {
        static log4net.ILog Log = log4net.LogManager.GetLogger( typeof( GenericUtil ) );
        /// <summary>
        /// Kind is Unspecified, which ToLocalTime treats as UTC.
        /// </summary>
        private static readonly DateTime UnixBase = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        /// <summary>
        /// A fraction above 1 divides the timestamp with integer division, so 1500000000123 with
        /// 1000 gives 1500000000 seconds. A fraction of 1, 0 or less leaves it unchanged.
        /// </summary>
        public static DateTime TimestampToDateTime(long timeStamp, int fraction)
        {
            long timeStampLocal = timeStamp;

            if (fraction > 1)
            {
                timeStampLocal = timeStamp / fraction;
            }
            
            // The epoch is shifted to local time before the seconds are added, so the result is
            // local time.
            return UnixBase.ToLocalTime().AddSeconds(timeStampLocal);
        }

        public static long DateTimeToTimestamp( DateTime dateTime )
        {
            // Fractional seconds are truncated; local input is converted to UTC first.
            DateTime utcDateTime = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return (long)utcDateTime.Subtract(UnixBase).TotalSeconds;
        }

        public static int GetIntValue( string stringValue )
        {
            int intValue;
            bool isValid = int.TryParse( stringValue, out intValue );
            if( false == isValid )
            {
                // Null, empty or non-numeric input all reach this branch.
                Log.Info("GetIntValue: Can't parse the value in row. Row skipped!");
                intValue = -1;
            }
            return intValue;
        }

        public static long GetLongValue( string stringValue )
        {
            long longValue;
            bool isValid = long.TryParse( stringValue, out longValue );
            if (false == isValid)
            {
                Log.Info("GetLongValue: Can't parse the value in row. Row skipped!");
                longValue = -1;
            }
            return longValue;
        }

        /// <summary>
        /// Only "true" or "false", in any case and with surrounding whitespace, parse. Anything
        /// else yields false.
        /// </summary>
        public static bool GetBoolValue(string stringValue)
        {
            bool boolValue;
            bool isValid = bool.TryParse(stringValue, out boolValue);
            if (isValid == false)
            {
                boolValue = false;
            }
            return boolValue;
        }
    }
}
