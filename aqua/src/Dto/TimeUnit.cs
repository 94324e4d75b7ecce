using System;

namespace aqua.Dto
{
    /// <summary>
    /// Unit of a time span (estimated or actual effort).
    /// </summary>
    [Serializable]
    public enum TimeUnit
    {
        Second,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year,
        Minutes,
        Days,
        Weeks,
        Months,
    }
}
