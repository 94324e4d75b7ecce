using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace aqua.Utils
{
    /// <summary>
    /// Helpers for lists: splitting into chunks (e.g. for SQL IN lists), grouping, CSV.
    /// </summary>
    public static class CollectionsUtil
    {
        /// <summary>
        /// Splits the list into consecutive sublists of at most <paramref name="_size"/> elements.
        /// </summary>
        public static IEnumerable<List<T>> SplitIntoSublists<T>(int _size, IEnumerable<T> _list)
        {
            List<T> current = new List<T>(_size);
            foreach (T item in _list)
            {
                current.Add(item);
                if (current.Count == _size)
                {
                    yield return current;
                    current = new List<T>(_size);
                }
            }
            if (current.Count > 0)
                yield return current;
        }

        /// <summary>
        /// Groups the list by the key the delegate gives, keeping the order of the elements within each group.
        /// </summary>
        public static IDictionary<K, IList<T>> ConvertListToDictionaryOfLists<K, T>(IEnumerable<T> _list, Func<T, K> _keySelector)
        {
            IDictionary<K, IList<T>> result = new Dictionary<K, IList<T>>();
            foreach (T item in _list)
            {
                K key = _keySelector(item);
                IList<T> group;
                if (!result.TryGetValue(key, out group))
                {
                    group = new List<T>();
                    result.Add(key, group);
                }
                group.Add(item);
            }
            return result;
        }

        /// <summary>
        /// "1,2,3"
        /// </summary>
        public static string ConvertIntArrayToCsv(int[] _values)
        {
            return string.Join(",", _values);
        }

        /// <summary>
        /// Checks that an update of a persisted child collection only touches its own elements: every element of
        /// the updated collection that already has an Id (non-zero) must be in the persisted collection.
        /// </summary>
        public static bool VerifyPersistedCollectionExclusiveUpdate<T>(IEnumerable<T> _persisted, IEnumerable<T> _updated)
        {
            if (_updated == null)
                return true;
            HashSet<object> persistedIds = new HashSet<object>((_persisted ?? Enumerable.Empty<T>()).Select(GetId));
            return _updated.Select(GetId).Where(id => !IsUnsaved(id)).All(persistedIds.Contains);
        }

        private static object GetId<T>(T _item)
        {
            if (_item == null)
                return null;
            PropertyInfo idProperty = _item.GetType().GetProperty("Id", BindingFlags.Public | BindingFlags.Instance);
            if (idProperty == null)
                throw new ArgumentException("Type " + _item.GetType() + " has no Id property");
            return idProperty.GetValue(_item, null);
        }

        private static bool IsUnsaved(object _id)
        {
            return _id == null || Convert.ToInt64(_id) == 0;
        }
    }
}
