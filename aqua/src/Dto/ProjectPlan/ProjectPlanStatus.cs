/*
 * The states a project plan can be in: ACTIVE, Published or Archived.
 */
using System;

namespace aqua.Dto.ProjectPlan
{
    [Serializable]
    public enum ProjectPlanStatus
    {
        ACTIVE,
        Published,
        Archived,
    }
}
