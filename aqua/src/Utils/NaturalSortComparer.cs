using System;
using System.Collections.Generic;

namespace aqua.Utils
{
    /// <summary>
    /// Compares the string forms of values "naturally": runs of digits are compared by their number,
    /// the rest case-insensitively, so "Step 2" comes before "Step 10". Null sorts first.
    /// </summary>
    [Serializable]
    public class NaturalSortComparer<T> : IComparer<T>
    {
        public int Compare(T x, T y)
        {
            return CompareStrings(x == null ? null : x.ToString(), y == null ? null : y.ToString());
        }

        private static int CompareStrings(string a, string b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return -1;
            if (b == null) return 1;

            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int startA = i, startB = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string numA = a.Substring(startA, i - startA).TrimStart('0');
                    string numB = b.Substring(startB, j - startB).TrimStart('0');
                    // longer number (without leading zeros) is the bigger one; same length: digit by digit
                    if (numA.Length != numB.Length)
                        return numA.Length.CompareTo(numB.Length);
                    int cmp = string.CompareOrdinal(numA, numB);
                    if (cmp != 0)
                        return cmp;
                }
                else
                {
                    int cmp = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                    if (cmp != 0)
                        return cmp;
                    i++;
                    j++;
                }
            }
            int rest = (a.Length - i).CompareTo(b.Length - j);
            return rest != 0 ? rest : string.CompareOrdinal(a, b);
        }
    }
}
