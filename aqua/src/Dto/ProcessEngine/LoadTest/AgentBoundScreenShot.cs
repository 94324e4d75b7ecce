using System;
using aqua.Dto.Attachments;

namespace aqua.Dto.ProcessEngine.LoadTest
{
    [Serializable]
    public class AgentBoundScreenShot
    {
        /// <summary>A screenshot an agent sent, with the agent it came from.</summary>
        public virtual string AgentCode { get; set; }
        public virtual ScreenShot ScreenShot { get; set; }
    }
}
