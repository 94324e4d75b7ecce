// Small stand-in for the TMS FlexCel library, written from this project's callers; the workbook itself is
// read and written by NPOI.
using System;

namespace FlexCel.Core
{
    /// <summary>
    /// Conversions between Excel serial dates and DateTime.
    /// </summary>
    public static class FlxDateTime
    {
        /// <summary>Days between the 1900 and the 1904 date systems.</summary>
        private const double Days1904 = 1462;

        /// <summary>
        /// Converts an Excel serial date to a DateTime. Returns false when the number is no
        /// valid date (not finite, negative, or beyond 9999-12-31).
        /// </summary>
        /// <param name="value">The serial number as stored in the cell.</param>
        /// <param name="dates1904">True when the workbook uses the 1904 date system.</param>
        /// <param name="result">The date, or DateTime.MinValue when false is returned.</param>
        public static bool TryFromOADate(double value, bool dates1904, out DateTime result)
        {
            result = DateTime.MinValue;
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
            {
                return false;
            }
            double oaDate = value;
            if (dates1904)
            {
                oaDate += Days1904;
            }
            else if (oaDate < 60)
            {
                // Excel counts the day 1900-02-29 that did not exist: serials below it are one
                // day later than the OLE automation dates of .NET.
                oaDate += 1;
            }
            // The largest valid OLE automation date is the end of 9999-12-31.
            if (oaDate >= 2958466)
            {
                return false;
            }
            result = DateTime.FromOADate(oaDate);
            return true;
        }
    }
}
