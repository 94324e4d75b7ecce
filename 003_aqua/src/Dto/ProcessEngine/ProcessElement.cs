using System;
using System.Collections.Generic;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class ProcessElement : ProcessBuildingBlock
    {
        /// <summary>A block run by one kind of agent (Ranorex, JMeter, shell, ...).</summary>
        public virtual string Description { get; set; }
        /// <summary>The simple building block this element belongs to.</summary>
        public virtual SimpleProcessBuildingBlock ParentBuildingBlock { get; set; }

        /// <summary>The kind of agent the element needs.</summary>
        public virtual AquaAgentJobTypes GetJobType()
        {
            return AquaAgentJobTypes.Unknown;
        }

        /// <summary>The agent job types an agent must support to run the element.</summary>
        public virtual IList<AquaAgentJobTypes> GetRequiredTypes()
        {
            return new List<AquaAgentJobTypes> { GetJobType() };
        }

        /// <summary>Elements that all agents of a pool must start together (load tests).</summary>
        public virtual bool RequiresSynchronizedPoolStart()
        {
            return false;
        }
    }
}
