using System;
using aqua.Dto.Interfaces;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class Script : aquaBaseObject, IAttachable, IObjectWithId
    {
        public Script()
        {
            ObjectType = ObjectType.Script;
        }

        /// <summary>A library script: a building block that test steps can use.</summary>
        public virtual SimpleProcessBuildingBlock ProcessBuildingBlock { get; set; }
        /// <summary>The agent job type of the script's element.</summary>
        public virtual AquaAgentJobTypes Technology { get; set; }
        public virtual bool HasMindMap { get; set; }
    }
}
