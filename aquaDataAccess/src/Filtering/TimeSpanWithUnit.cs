using System;
using System.Globalization;
using aqua.Dto;

namespace aqua.DataAccess.Filtering
{
    /// <summary>
    /// A time span given as an amount and a unit (estimated or actual effort). Spans in different
    /// units are compared by their length in seconds; the multipliers are the same ones the
    /// filter HQL uses (TimeSpanWithUnitOperatorHQLGenerator), with a day of 24 hours, a week of
    /// 7 days, a month of 30 days and a year of 365 days.
    /// </summary>
    [Serializable]
    public class TimeSpanWithUnit
    {
        private static readonly TimeUnit[] UnitsLargestFirst = { TimeUnit.Year, TimeUnit.Month, TimeUnit.Week, TimeUnit.Day, TimeUnit.Hour, TimeUnit.Minute, TimeUnit.Second };

        public TimeSpanWithUnit(decimal _duration, TimeUnit _unit)
        {
            Duration = _duration;
            Unit = _unit;
        }

        public decimal Duration { get; private set; }

        public TimeUnit Unit { get; private set; }

        /// <summary>Seconds in one unit.</summary>
        public static int GetMultiplierForTimeUnit(TimeUnit _unit)
        {
            switch (_unit)
            {
                case TimeUnit.Second: return 1;
                case TimeUnit.Minute:
                case TimeUnit.Minutes: return 60;
                case TimeUnit.Hour: return 60 * 60;
                case TimeUnit.Day:
                case TimeUnit.Days: return 24 * 60 * 60;
                case TimeUnit.Week:
                case TimeUnit.Weeks: return 7 * 24 * 60 * 60;
                case TimeUnit.Month:
                case TimeUnit.Months: return 30 * 24 * 60 * 60;
                case TimeUnit.Year: return 365 * 24 * 60 * 60;
                default: throw new ArgumentOutOfRangeException("_unit", _unit, "Unknown time unit");
            }
        }

        public decimal GetDurationInSeconds()
        {
            return Duration * GetMultiplierForTimeUnit(Unit);
        }

        /// <summary>
        /// The same span in the largest unit that holds it as a whole number (e.g. 120 minutes
        /// become 2 hours); a span that fits no larger unit keeps its unit.
        /// </summary>
        public TimeSpanWithUnit ConvertToLargestPossibleUnit()
        {
            decimal seconds = GetDurationInSeconds();
            if (seconds == 0)
            {
                return new TimeSpanWithUnit(Duration, Unit);
            }
            int ownMultiplier = GetMultiplierForTimeUnit(Unit);
            foreach (TimeUnit unit in UnitsLargestFirst)
            {
                int multiplier = GetMultiplierForTimeUnit(unit);
                if (multiplier < ownMultiplier)
                {
                    break;
                }
                decimal amount = seconds / multiplier;
                if (amount == decimal.Truncate(amount))
                {
                    return new TimeSpanWithUnit(amount, unit);
                }
            }
            return new TimeSpanWithUnit(Duration, Unit);
        }

        /// <summary>Amount and unit, e.g. "1.5 Hour"; empty for null.</summary>
        public static string GetStringRepresentation(TimeSpanWithUnit _value, CultureInfo _culture)
        {
            if (_value == null)
            {
                return "";
            }
            return _value.Duration.ToString("0.##", _culture ?? CultureInfo.CurrentCulture) + " " + _value.Unit;
        }

        public override string ToString()
        {
            return GetStringRepresentation(this, CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            var other = obj as TimeSpanWithUnit;
            return other != null && other.GetDurationInSeconds() == GetDurationInSeconds();
        }

        public override int GetHashCode()
        {
            return GetDurationInSeconds().GetHashCode();
        }
    }
}
