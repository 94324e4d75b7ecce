using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public class IdArrayOneDimensionalChartDataPostProcessor : IOneDimensionalChartDataPostProcessor
    {
        /// <summary>
        /// A multi-choice value holding ids ("12; 34") is counted once for each id, so the groups are the
        /// single ids. An empty value is one group with value null.
        /// </summary>
        public void PostProcess(OneDimensionalChartData _data)
        {
            if (_data?.Data == null) return;
            var counts = new Dictionary<int, long>();
            long emptyCount = 0;
            foreach (var element in _data.Data)
            {
                var ids = MultiValueSplitter.Split(element.Value as string).Select(int.Parse).ToList();
                if (ids.Count == 0) emptyCount += element.Count;
                foreach (var id in ids)
                {
                    counts.TryGetValue(id, out long count);
                    counts[id] = count + element.Count;
                }
            }
            var result = counts.Select(kv => new OneDimensionalDataElement(kv.Key, kv.Value)).ToList();
            if (emptyCount > 0) result.Add(new OneDimensionalDataElement(null, emptyCount));
            _data.Data = result;
        }
    }
}
