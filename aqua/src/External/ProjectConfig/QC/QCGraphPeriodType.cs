/*
 * Periods a graph can cover, from the last seven days to all days.
 */
namespace aqua.External.ProjectConfig.QC
{
    public enum QCGraphPeriodType
    {
        LastSevenDays = 0,
        LastFiveWeeks = 1,
        LastTwelveMonths = 2,
        AllDays = 3
    }
}
