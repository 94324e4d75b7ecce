using System;

namespace aqua.BusinessLogic.ServerSide.Licensing
{
    /// <summary>
    /// The current time, as the licence checks see it.
    /// </summary>
    public interface IDateTimeService
    {
        DateTime Now { get; }
    }

    /// <summary>
    /// The system clock (local time).
    /// </summary>
    public class DateTimeService : IDateTimeService
    {
        public DateTime Now => DateTime.Now;
    }
}
