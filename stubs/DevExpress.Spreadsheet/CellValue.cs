// Small stand-in for the DevExpress Spreadsheet document API, written from this project's callers; the
// workbook file itself is written by NPOI.
using System;
using System.Globalization;

namespace DevExpress.Spreadsheet
{
    /// <summary>
    /// Value of a cell: empty, text, a number, a boolean or a date.
    /// </summary>
    public class CellValue
    {
        public static readonly CellValue Empty = new CellValue(null);

        private CellValue(object value)
        {
            Raw = value;
        }

        /// <summary>The value as string, double, bool or DateTime; null when empty.</summary>
        internal object Raw { get; }

        public bool IsEmpty
        {
            get { return Raw == null; }
        }

        public static implicit operator CellValue(string value)
        {
            return value == null ? Empty : new CellValue(value);
        }

        public static implicit operator CellValue(double value)
        {
            return new CellValue(value);
        }

        public static implicit operator CellValue(bool value)
        {
            return new CellValue(value);
        }

        public static implicit operator CellValue(DateTime value)
        {
            return new CellValue(value);
        }

        /// <summary>
        /// Value for an object: strings, numbers, booleans and dates are kept as such, null is
        /// empty, anything else becomes its text.
        /// </summary>
        public static CellValue FromObject(object value)
        {
            switch (value)
            {
                case null:
                    return Empty;
                case CellValue cellValue:
                    return cellValue;
                case string s:
                    return s;
                case bool b:
                    return b;
                case DateTime d:
                    return d;
                case char c:
                    return c.ToString();
                case double _:
                case float _:
                case decimal _:
                case int _:
                case long _:
                case short _:
                case byte _:
                case uint _:
                case ulong _:
                case ushort _:
                case sbyte _:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        public override string ToString()
        {
            switch (Raw)
            {
                case null:
                    return string.Empty;
                case bool b:
                    return b ? "TRUE" : "FALSE";
                case double d:
                    return d.ToString(CultureInfo.CurrentCulture);
                case DateTime d:
                    return d.ToString(CultureInfo.CurrentCulture);
                default:
                    return Raw.ToString();
            }
        }
    }
}
