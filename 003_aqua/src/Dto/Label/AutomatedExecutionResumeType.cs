using System;

namespace aqua.Dto.Label
{
    [Serializable]
    public enum AutomatedExecutionResumeType
    {
        Manually,
    }
}
