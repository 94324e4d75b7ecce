using System;

namespace aqua.Dto.ProjectPlan
{
    [Serializable]
    public enum StageGateRole
    {
        /// <summary>The role a user has at a stage gate activity.</summary>
        None,
        Reviewer,
        Approver,
    }
}
