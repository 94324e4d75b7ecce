using System;

namespace aqua.Dto.Integrations
{
    [Serializable]
    public class IntegrationConfig
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual int CustomerId { get; set; }
        public virtual int? ProjectId { get; set; }

        /// <summary>Turns this object into an unsaved one (Id 0, Version 0).</summary>
        public virtual void MakeTransient()
        {
            Id = 0;
            Version = 0;
        }
    }
}
