using System;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// Tells the clients of a customer that user views were created, changed or deleted.
    /// </summary>
    [Serializable]
    public class CachedContentChangedUserViewsSignalREvent
    {
        public CachedContentChangedUserViewsSignalREvent(int _customerId)
        {
            CustomerId = _customerId;
        }

        public int CustomerId { get; set; }

        /// <summary>
        /// Name of the event for the clients.
        /// </summary>
        public string EventType
        {
            get { return GetType().Name; }
        }

        public int[] CreatedUserViews { get; set; }

        public int[] ModifiedUserViews { get; set; }

        public int[] DeletedUserViews { get; set; }
    }
}
