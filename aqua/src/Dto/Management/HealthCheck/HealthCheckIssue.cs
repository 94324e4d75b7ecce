using System;

namespace aqua.Dto.Management.HealthCheck
{
    [Serializable]
    public class HealthCheckIssue
    {
        /// <summary>A problem the database health check found; a fatal one stops the server start.</summary>
        public virtual bool Fatal { get; set; }
        public virtual string Message { get; set; }
    }
}
