namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    /// <summary>
    /// Severity of an issue registered for an item of a batch update.
    /// </summary>
    public enum BatchItemUpdateLongRunningTaskIssueType
    {
        Error
    }
}
