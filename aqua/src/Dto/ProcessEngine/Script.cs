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

        /// <summary>A copy gets a block of its own, so the block stays with this script.</summary>
        public override void OnCreatingCopy(User _user)
        {
            base.OnCreatingCopy(_user);
            ProcessBuildingBlock = (SimpleProcessBuildingBlock)ProcessBuildingBlock?.CreateTransientCopy();
        }
    }
}
