/*
 * Choices for how a batch operation on plans reacts to problems.
 */
using System;

namespace aqua.Dto.ProjectPlan.Analysis.Evaluator
{
    [Serializable]
    public enum ProjectPlanBatchOperationOptions
    {
        AbortIfProblemOccurs,
        ProceedIfProblemOccurs,
        ProceedIgnoreLockedPlans,
    }
}
