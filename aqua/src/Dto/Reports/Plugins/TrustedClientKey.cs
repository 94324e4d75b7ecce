using System;

namespace aqua.Dto.Reports.Plugins
{
    [Serializable]
    public class TrustedClientKey
    {
        /// <summary>Key a trusted client (e.g. a report plugin host) authenticates with for a customer.</summary>
        public virtual int Id { get; set; }
        public virtual int CustomerId { get; set; }
        public virtual string ClientKey { get; set; }
    }
}
