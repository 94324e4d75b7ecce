using System;

namespace aqua.Dto.History.Elements
{
    /// <summary>
    /// Kind of element within an item whose own changes are grouped.
    /// </summary>
    [Serializable]
    public enum HistoryInnerElementType
    {
        TestStepChanged = 0,
        TestScenarioTestJobParameterChanged = 1,
        ProjectPlanActivityChanged = 2,
        ProjectPlanActivityGateCheckInfo = 3,
    }
}
