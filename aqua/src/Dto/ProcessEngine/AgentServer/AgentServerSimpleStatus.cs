/*
 * Coarse agent state, where NotSet means no live status is known.
 */
using System;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public enum AgentServerSimpleStatus
    {
        NotSet,
        Idle,
        Busy,
        Active,
    }
}
