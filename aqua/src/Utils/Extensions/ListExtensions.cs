using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Utils.Extensions
{
    /// <summary>
    /// Contains the extensions for list.
    /// </summary>
    public static class ListExtensions
    {
        #region HasDuplicate

        /// <summary>
        /// Returns true if the collection has duplicate objects.
        /// Thanks to https://stackoverflow.com/questions/203967/linq-to-find-duplicates-in-a-listt
        /// </summary>
        public static bool HasDuplicate<T>(this IList<T> list)
        {
            // Compares with the default equality of T. For example, {1, 2, 2} has count 3 and 2
            // distinct values, so this returns true. A null list throws.
            return list.Count != list.Distinct().Count();
        }
        #endregion

        #region GetDuplicates

        /// <summary>
        /// Returns duplicates in collection.
        /// Thanks to https://stackoverflow.com/questions/203967/linq-to-find-duplicates-in-a-listt
        /// </summary>
        public static IList<T> GetDuplicates<T>(this IList<T> list)
        {
            // Each duplicated value is returned once, so {1, 2, 2, 2, 3, 3} gives {2, 3}.
            return list.GroupBy(x => x).Where(group => group.Count() > 1).Select(group => group.Key).ToList();
        }
        #endregion

        #region IsNullOrEmpty

        /// <summary>
        /// Returns true if the specified collection is null or empty.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IList<T> list)
        {
            if (list == null)
                return true;
            if (list.Count == 0)
                return true;
            return false;
        }
        #endregion

        #region Join

        /// <summary>
        /// Joins the specified lists.
        /// </summary>
        public static List<T> Join<T>(this List<T> first, List<T> second)
        {
            // When one side is null, the other list itself is returned rather than a copy, and
            // both null gives null. Only when both are set is a new list created.
            if (first == null)
                return second;
            if (second == null)
                return first;
            return first.Concat(second).ToList();
        }
        #endregion
    }
}
