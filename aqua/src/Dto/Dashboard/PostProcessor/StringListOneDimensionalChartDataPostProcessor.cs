using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public class StringListOneDimensionalChartDataPostProcessor : IOneDimensionalChartDataPostProcessor
    {
        /// <summary>
        /// A string-list value ("a; b") is counted once for each of its entries, so the groups are the
        /// single entries. Entries are trimmed; an empty list is one group with value null.
        /// </summary>
        public void PostProcess(OneDimensionalChartData _data)
        {
            if (_data?.Data == null) return;
            var counts = new Dictionary<string, long>();
            long emptyCount = 0;
            foreach (var element in _data.Data)
            {
                var entries = MultiValueSplitter.Split(element.Value as string);
                if (entries.Count == 0) emptyCount += element.Count;
                foreach (var entry in entries)
                {
                    counts.TryGetValue(entry, out long count);
                    counts[entry] = count + element.Count;
                }
            }
            var result = counts.Select(kv => new OneDimensionalDataElement(kv.Key, kv.Value)).ToList();
            if (emptyCount > 0) result.Add(new OneDimensionalDataElement(null, emptyCount));
            _data.Data = result;
        }
    }
}
