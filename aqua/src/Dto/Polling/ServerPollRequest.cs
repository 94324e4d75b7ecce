using System;

namespace aqua.Dto.Polling
{
    [Serializable]
    public class ServerPollRequest
    {
        /// <summary>Chosen by the client to match the response to its request.</summary>
        public virtual string Guid { get; set; }
    }
}
