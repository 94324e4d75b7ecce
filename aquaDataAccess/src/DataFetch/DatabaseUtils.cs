using System;

namespace aqua.DataAccess.DataFetch
{
    /// <summary>
    /// Reads columns of rows returned as object[] by queries.
    /// </summary>
    public static class DatabaseUtils
    {
        /// <summary>
        /// The column as int; null for a missing or DBNull value. Databases return numbers as
        /// several types (int, long, decimal, short), so the value is converted.
        /// </summary>
        public static int? GetInt32(object[] _row, int _index)
        {
            if (_row == null || _index < 0 || _index >= _row.Length)
            {
                return null;
            }
            object value = _row[_index];
            if (value == null || value is DBNull)
            {
                return null;
            }
            return Convert.ToInt32(value);
        }
    }
}
