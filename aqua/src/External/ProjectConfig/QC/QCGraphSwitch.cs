/*
 * Names the switches that can be set on a graph.
 */
namespace aqua.External.ProjectConfig.QC
{
    public enum QCGraphSwitch
    {
        PeriodType = 0,
        ShowNotCoveredParents = 1,
        ShowDailyInfo = 2
    }
}
