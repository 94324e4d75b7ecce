using System.Collections.Generic;
using System.Text;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Reads comma-separated value lists as stored in settings and import cells
    /// ("Open, \"In progress, late\", Closed").
    /// </summary>
    public static class CsvHelper
    {
        /// <summary>
        /// Splits at commas outside double quotes; quotes around a value are removed and a doubled
        /// quote inside quotes stands for one. Values are not trimmed. Null or empty gives no values.
        /// </summary>
        public static string[] ParseFromCsv(string _csv)
        {
            var values = new List<string>();
            if (string.IsNullOrEmpty(_csv))
            {
                return values.ToArray();
            }

            var current = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < _csv.Length; i++)
            {
                char c = _csv[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < _csv.Length && _csv[i + 1] == '"')
                        {
                            current.Append('"');
                            i++;
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else if (c == '"')
                {
                    inQuotes = true;
                }
                else if (c == ',')
                {
                    values.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            values.Add(current.ToString());
            return values.ToArray();
        }
    }
}
