/*
 * Poll answer with a time and a status. Its Guid pairs it with the request.
 */
using System;

namespace aqua.Dto.Polling
{
    [Serializable]
    public class ServerPollResponse
    {
        public virtual string Guid { get; set; }
        public virtual DateTime TimeStamp { get; set; }
        public virtual PollingResponseStatus ResponseStatus { get; set; }
    }
}
