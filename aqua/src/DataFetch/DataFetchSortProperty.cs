using System;

namespace aqua.DataFetch
{
    /// <summary>
    /// One sort level of a <see cref="BaseObjectDataFetchRequest"/>: the item property and the direction.
    /// </summary>
    [Serializable]
    public class DataFetchSortProperty
    {
        public string PropertyName { get; set; }

        public bool Ascending { get; set; }
    }
}
