using System;
using System.Collections.Generic;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public class SingleAgentServer : AgentServerBase
    {
        /// <summary>The job type the agent reported in its first keep-alive.</summary>
        public virtual AquaAgentJobTypes SupportedType { get; set; }
        /// <summary>Current status from the keep-alives (not stored).</summary>
        public virtual AgentServerStatus Status { get; set; }

        /// <summary>While the agent's keep-alives come (its status is filled from them): Busy when they say it is executing, else Idle; else NotSet.</summary>
        public override AgentServerSimpleStatus SimpleStatus
        {
            get { return Status == null || Status.Status == AgentServerExecutionStatus.UnableToConnect ? AgentServerSimpleStatus.NotSet : Status.Status == AgentServerExecutionStatus.Executing ? AgentServerSimpleStatus.Busy : AgentServerSimpleStatus.Idle; }
        }

        public override IList<AquaAgentJobTypes> GetSupportedTypes()
        {
            var result = new List<AquaAgentJobTypes> { SupportedType };
            if (SupportedType == AquaAgentJobTypes.JMeter)
            {
                result.Add(AquaAgentJobTypes.LoadTest);
            }
            return result;
        }
    }
}
