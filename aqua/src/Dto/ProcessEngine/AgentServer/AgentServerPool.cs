using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public class AgentServerPool : AgentServerBase
    {
        public virtual IList<SingleAgentServer> AgentList { get; set; } = new List<SingleAgentServer>();

        /// <summary>Idle when any of its agents is idle, else Busy when any is busy, else NotSet.</summary>
        public override AgentServerSimpleStatus SimpleStatus
        {
            get { return AgentList.Any(a => a.SimpleStatus == AgentServerSimpleStatus.Idle) ? AgentServerSimpleStatus.Idle : AgentList.Any(a => a.SimpleStatus == AgentServerSimpleStatus.Busy) ? AgentServerSimpleStatus.Busy : AgentServerSimpleStatus.NotSet; }
        }

        public override IList<AquaAgentJobTypes> GetSupportedTypes()
        {
            return AgentList == null ? new List<AquaAgentJobTypes>() : AgentList.SelectMany(a => a.GetSupportedTypes()).Distinct().ToList();
        }

        /// <summary>
        /// The connected agents of the pool that support all required types, idle ones first; null if
        /// there is none.
        /// </summary>
        public virtual IList<SingleAgentServer> GetBestAgentsExecutingTypes(IList<AquaAgentJobTypes> _requiredTypes)
        {
            if (AgentList == null)
            {
                return null;
            }
            var agents = AgentList
                .Where(a => _requiredTypes.All(t => a.GetSupportedTypes().Contains(t)))
                .Where(a => a.Status == null || a.Status.Status != AgentServerExecutionStatus.UnableToConnect)
                .OrderBy(a => a.SimpleStatus == AgentServerSimpleStatus.Idle ? 0 : 1)
                .ToList();
            return agents.Count == 0 ? null : agents;
        }
    }
}
