namespace aqua.DashboardNG.Widget.Model
{
    /// <summary>
    /// Why a new order of dashboard widgets was refused.
    /// </summary>
    public enum ReorderWidgetsExceptionType
    {
        NewPositionsOnList,
        InvalidPositionOnList,
        DuplicatedPositionOnList,
        DuplicatedWidgetIdOnList,
        WidgetIdNotInDashboard
    }
}
