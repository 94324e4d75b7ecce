using System.Collections.Generic;
using System.Linq;

namespace aqua.DataAccess
{
    /// <summary>
    /// Counts how often each value occurs; used to summarize the entities and collections held
    /// by a session (NHibernateHelper.DumpSessionStatistics).
    /// </summary>
    internal class StatsCounter<T>
    {
        private readonly Dictionary<T, int> _Counts = new Dictionary<T, int>();

        public void Add(T _value)
        {
            int count;
            _Counts.TryGetValue(_value, out count);
            _Counts[_value] = count + 1;
        }

        public void AddAll(IEnumerable<T> _values)
        {
            foreach (T value in _values)
            {
                Add(value);
            }
        }

        /// <summary>Each value with its count, the most frequent first.</summary>
        public IList<KeyValuePair<T, int>> GetStatistics()
        {
            return _Counts.OrderByDescending(kv => kv.Value).ToList();
        }
    }
}
