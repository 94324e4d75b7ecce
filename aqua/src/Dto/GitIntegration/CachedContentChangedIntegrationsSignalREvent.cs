/*
 * Event payload carrying only the customer id. The parameterless constructor leaves CustomerId at
 * 0.
 */
using System;

namespace aqua.Dto.GitIntegration
{
    [Serializable]
    public class CachedContentChangedIntegrationsSignalREvent
    {
        public CachedContentChangedIntegrationsSignalREvent() { }

        public CachedContentChangedIntegrationsSignalREvent(int _customerId)
        {
            CustomerId = _customerId;
        }

        public virtual int CustomerId { get; set; }
    }
}
