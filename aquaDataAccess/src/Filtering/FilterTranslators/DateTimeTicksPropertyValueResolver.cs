using System;
using NHibernate;

namespace aqua.DataAccess.Filtering.FilterTranslators
{
    /// <summary>
    /// In case DateTime.Today, the ticks of the filter value must be resolved lazily, so that the filter will always be valid for today, even if the 
    /// period extends over the dates. 
    /// 
    /// Application of that mechanism must be done in the filter driver only.
    /// 
    /// </summary>
    public class DateTimeTicksPropertyValueResolver
    {
        public DateTimeTicksPropertyValueResolver(){}

        public object GetValue (DateTime? _value)
        {
            // A null value stands for "today" and is read at call time, so a filter reused after
            // midnight compares against the start of the current day rather than its build time.
            return _value.HasValue ? _value.Value.Ticks : DateTime.Today.Ticks;
        }
    }
}
