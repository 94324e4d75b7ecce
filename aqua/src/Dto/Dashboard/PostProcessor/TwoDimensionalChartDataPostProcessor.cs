using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public class TwoDimensionalChartDataPostProcessor<TGroupBy, TXAxis> : ITwoDimensionalChartDataPostProcessor
    {
        /// <summary>
        /// Splits multi-choice values ("12; 34") of the group-by and/or x-axis dimension into their
        /// single entries and sums the counts per (x-axis, group-by) pair. TGroupBy/TXAxis give the
        /// entry type per dimension: string for string lists, int for id lists.
        /// </summary>
        public TwoDimensionalChartDataPostProcessor(bool _separateSplitGroupByList, bool _separateSplitXAxisList)
        {
            SeparateSplitGroupByList = _separateSplitGroupByList;
            SeparateSplitXAxisList = _separateSplitXAxisList;
        }

        public virtual bool SeparateSplitGroupByList { get; set; }
        public virtual bool SeparateSplitXAxisList { get; set; }

        public void PostProcess(TwoDimensionalChartData _data)
        {
            if (_data?.Data == null) return;
            var counts = new Dictionary<Tuple<object, object>, long>();
            var order = new List<Tuple<object, object>>();
            foreach (var element in _data.Data)
            {
                var xValues = SeparateSplitXAxisList ? Split<TXAxis>(element.XAxisValue) : new List<object> { element.XAxisValue };
                var groupValues = SeparateSplitGroupByList ? Split<TGroupBy>(element.GroupByValue) : new List<object> { element.GroupByValue };
                foreach (var x in xValues)
                {
                    foreach (var group in groupValues)
                    {
                        var key = Tuple.Create(x, group);
                        if (!counts.ContainsKey(key))
                        {
                            counts[key] = 0;
                            order.Add(key);
                        }
                        counts[key] += element.Count;
                    }
                }
            }
            _data.Data = order.Select(key => new TwoDimensionalDataElement(key.Item1, key.Item2, counts[key])).ToList();
        }

        /// <summary>The single entries of a list value; an empty list gives one null entry.</summary>
        private static List<object> Split<T>(object _value)
        {
            var entries = MultiValueSplitter.Split(_value as string);
            if (entries.Count == 0) return new List<object> { null };
            if (typeof(T) == typeof(int)) return entries.Select(e => (object)int.Parse(e)).ToList();
            return entries.Cast<object>().ToList();
        }
    }
}
