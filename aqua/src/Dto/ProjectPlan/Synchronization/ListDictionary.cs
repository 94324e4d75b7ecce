/*
 * Dictionary from a key to a list of values, filled one value at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace aqua.Dto.ProjectPlan.Synchronization
{
    [Serializable]
    public class ListDictionary<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        /// <summary>A dictionary of lists: AddToList creates the key's list on first use.</summary>
        public ListDictionary() { }

        /// <summary>
        /// Lets binary deserialization rebuild the dictionary through the base constructor.
        /// </summary>
        protected ListDictionary(System.Runtime.Serialization.SerializationInfo _info, System.Runtime.Serialization.StreamingContext _context) : base(_info, _context) { }

        public virtual void AddToList(TKey _key, TValue _value)
        {
            List<TValue> list;
            // The first value for a key creates and stores its list, and later values append to
            // it: adding (a,1) then (a,2) gives a → [1,2].
            if (!TryGetValue(_key, out list))
            {
                list = new List<TValue>();
                Add(_key, list);
            }
            list.Add(_value);
        }
    }
}
