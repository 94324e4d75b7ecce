/*
 * Breaks a stored multi-value string into the entries the chart post processors count. For
 * example, " a; ;b " gives ["a", "b"], while null or empty gives an empty list. Duplicate entries
 * are kept.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Dashboard.PostProcessor
{
    public static class MultiValueSplitter
    {
        /// <summary>Splits a stored multi-value ("a; b") into its trimmed, non-empty entries.</summary>
        public static List<string> Split(string _value)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(_value)) return result;
            foreach (var part in _value.Split(';'))
            {
                var entry = part.Trim();
                if (entry.Length > 0) result.Add(entry);
            }
            return result;
        }
    }
}
