using System;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public class AgentServerStatus
    {
        /// <summary>After this time without keep-alive an agent counts as not connected.</summary>
        public static readonly TimeSpan KeepAliveTimeout = TimeSpan.FromMinutes(2);

        public virtual DateTime? LastKeepAlive { get; set; }
        public virtual AgentServerExecutionStatus Status { get; set; }

        /// <summary>Takes over a keep-alive received now.</summary>
        public virtual void Update(KeepAlive _keepAlive)
        {
            LastKeepAlive = DateTime.Now;
            Status = _keepAlive.Status;
        }

        /// <summary>An agent whose last keep-alive is too old becomes UnableToConnect.</summary>
        public virtual void RecalculateStatus(DateTime _now)
        {
            if (!LastKeepAlive.HasValue || _now - LastKeepAlive.Value > KeepAliveTimeout)
            {
                Status = AgentServerExecutionStatus.UnableToConnect;
            }
        }
    }
}
