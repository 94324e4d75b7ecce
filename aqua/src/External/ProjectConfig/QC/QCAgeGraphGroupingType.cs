/*
 * Time buckets for grouping an age graph, from none to one year.
 */
namespace aqua.External.ProjectConfig.QC
{
    public enum QCAgeGraphGroupingType
    {
        NoGrouping = 0,
        OneWeek = 1,
        OneMonth = 2,
        SixMonths = 3,
        OneYear = 4
    }
}
