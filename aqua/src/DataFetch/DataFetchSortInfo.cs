using System;

namespace aqua.DataFetch
{
    /// <summary>
    /// One sort level of a data fetch: the field (by its title), the direction and whether the result is also
    /// grouped by it.
    /// </summary>
    [Serializable]
    public class DataFetchSortInfo
    {
        public string PropertyTitle { get; set; }

        public bool Ascending { get; set; }

        public bool GroupBy { get; set; }
    }
}
