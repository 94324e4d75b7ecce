using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public class AgentServerBase
    {
        /// <summary>A test automation agent or a pool of agents of a project. Agents log in with their access code.</summary>
        public virtual int Id { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual string Name { get; set; }
        /// <summary>Access code the agent authenticates with; unique over all agents.</summary>
        public virtual string Code { get; set; }
        /// <summary>Idle/busy state shown in the agent lists, computed from the agent's status.</summary>
        public virtual AgentServerSimpleStatus SimpleStatus
        {
            get { return AgentServerSimpleStatus.NotSet; }
        }

        /// <summary>The agent job types the agent (or any agent of the pool) can run.</summary>
        public virtual IList<AquaAgentJobTypes> GetSupportedTypes()
        {
            return new List<AquaAgentJobTypes>();
        }

        /// <summary>Assigns a new random access code (32 hex characters).</summary>
        public virtual void GenerateAccessCode()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            Code = BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
