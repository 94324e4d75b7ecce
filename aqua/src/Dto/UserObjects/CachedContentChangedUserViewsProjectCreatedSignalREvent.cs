using System;

namespace aqua.Dto.UserObjects
{
    /// <summary>
    /// Tells the clients of a customer that a new project got the user views of the project it
    /// was copied from.
    /// </summary>
    [Serializable]
    public class CachedContentChangedUserViewsProjectCreatedSignalREvent
    {
        public CachedContentChangedUserViewsProjectCreatedSignalREvent(int _customerId, int _projectId)
        {
            CustomerId = _customerId;
            ProjectId = _projectId;
        }

        public int CustomerId { get; set; }

        public string EventType
        {
            get { return GetType().Name; }
        }

        public int ProjectId { get; set; }
    }
}
