/*
 * Poll outcome: answered, or the client should retry later.
 */
using System;

namespace aqua.Dto.Polling
{
    [Serializable]
    public enum PollingResponseStatus
    {
        Ok,
        RetryDelayed,
    }
}
