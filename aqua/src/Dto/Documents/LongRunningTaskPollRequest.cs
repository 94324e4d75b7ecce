/*
 * Poll request for the state of a long-running task, by GUID.
 */
using System;
using aqua.Dto.Polling;

namespace aqua.Dto.Documents
{
    [Serializable]
    public class LongRunningTaskPollRequest : ServerPollRequest
    {
        public virtual string TaskGuid { get; set; }
    }
}
