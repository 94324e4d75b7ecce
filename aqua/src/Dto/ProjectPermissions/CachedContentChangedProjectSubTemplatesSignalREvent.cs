/*
 * Payload carrying the customer and the affected project IDs; unlike the entity event, it has no
 * Created flag.
 */
using System;

namespace aqua.Dto.ProjectPermissions
{
    [Serializable]
    public class CachedContentChangedProjectSubTemplatesSignalREvent
    {
        public CachedContentChangedProjectSubTemplatesSignalREvent() { }

        public CachedContentChangedProjectSubTemplatesSignalREvent(int _customerId)
        {
            CustomerId = _customerId;
        }

        public virtual int CustomerId { get; set; }
        public virtual int[] ModifiedProjects { get; set; }
    }
}
