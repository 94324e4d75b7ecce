using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Utils
{
    /// <summary>
    /// Compares an old and a new version of a list by the identity of its elements: which elements were added,
    /// which removed, and the pairs (old, new) of elements in both lists (the caller decides whether a pair
    /// changed). Orders follow the lists. Null lists count as empty.
    /// </summary>
    public class ListComparer<T> : IDisposable
    {
        /// <summary>
        /// The identity of an element (e.g. its id); elements with equal identities are the same element.
        /// </summary>
        public delegate object Identity(T _element);

        public ListComparer(IEnumerable<T> _oldList, IEnumerable<T> _newList, Identity _identity)
        {
            List<T> oldList = (_oldList ?? Enumerable.Empty<T>()).ToList();
            List<T> newList = (_newList ?? Enumerable.Empty<T>()).ToList();

            var oldByIdentity = new Dictionary<object, T>();
            foreach (T element in oldList)
            {
                object key = _identity(element);
                if (key != null && !oldByIdentity.ContainsKey(key))
                    oldByIdentity.Add(key, element);
            }
            var newIdentities = new HashSet<object>(newList.Select(e => _identity(e)).Where(k => k != null));

            AddedElements = new List<T>();
            ModifiedElements = new List<KeyValuePair<T, T>>();
            foreach (T element in newList)
            {
                object key = _identity(element);
                T oldElement;
                if (key != null && oldByIdentity.TryGetValue(key, out oldElement))
                    ModifiedElements.Add(new KeyValuePair<T, T>(oldElement, element));
                else
                    AddedElements.Add(element);
            }
            RemovedElements = oldList.Where(e => { object key = _identity(e); return key == null || !newIdentities.Contains(key); }).ToList();

            // The elements in both lists, in the old order, against the same elements in the new order.
            List<object> commonInOldOrder = oldList.Select(e => _identity(e)).Where(k => k != null && newIdentities.Contains(k)).Distinct().ToList();
            List<object> commonInNewOrder = ModifiedElements.Select(p => _identity(p.Value)).Distinct().ToList();
            AnyRearrangedElements = !commonInOldOrder.SequenceEqual(commonInNewOrder);
        }

        /// <summary>
        /// True if the elements in both lists stand in another order in the new list than in the old one.
        /// </summary>
        public bool AnyRearrangedElements { get; private set; }

        /// <summary>
        /// Elements only in the new list.
        /// </summary>
        public IList<T> AddedElements { get; private set; }

        /// <summary>
        /// Elements only in the old list.
        /// </summary>
        public IList<T> RemovedElements { get; private set; }

        /// <summary>
        /// Pairs (old, new) of the elements that are in both lists.
        /// </summary>
        public IList<KeyValuePair<T, T>> ModifiedElements { get; private set; }

        public void Dispose()
        {
            AddedElements = new List<T>();
            RemovedElements = new List<T>();
            ModifiedElements = new List<KeyValuePair<T, T>>();
        }
    }
}
