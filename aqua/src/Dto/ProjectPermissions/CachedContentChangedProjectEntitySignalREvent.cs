/*
 * Payload carrying the customer, whether something was created, and the affected project IDs; the
 * constructor sets only the customer.
 */
using System;

namespace aqua.Dto.ProjectPermissions
{
    [Serializable]
    public class CachedContentChangedProjectEntitySignalREvent
    {
        public CachedContentChangedProjectEntitySignalREvent() { }

        public CachedContentChangedProjectEntitySignalREvent(int _customerId)
        {
            CustomerId = _customerId;
        }

        public virtual int CustomerId { get; set; }
        public virtual bool Created { get; set; }
        public virtual int[] ModifiedProjects { get; set; }
    }
}
