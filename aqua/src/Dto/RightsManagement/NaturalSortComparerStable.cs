using System;
using System.Collections.Generic;
using aqua.Utils;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// Natural sort order ("a2" before "a10"); values that are equal in natural order are ordered
    /// by their ordinal text, so the order does not depend on the input order.
    /// </summary>
    public class NaturalSortComparerStable<T> : IComparer<T>
    {
        private readonly NaturalSortComparer<T> _Natural = new NaturalSortComparer<T>();

        public int Compare(T _x, T _y)
        {
            int result = _Natural.Compare(_x, _y);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(_x == null ? null : _x.ToString(), _y == null ? null : _y.ToString());
        }
    }
}
