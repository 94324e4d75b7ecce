using System.Collections.Generic;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// Lookups that yield the default value instead of throwing for a missing key.
    /// </summary>
    internal static class DictionaryExtensions
    {
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> _dictionary, TKey _key)
        {
            return _key != null && _dictionary.TryGetValue(_key, out var value) ? value : default(TValue);
        }
    }
}
