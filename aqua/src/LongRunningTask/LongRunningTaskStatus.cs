namespace aqua.LongRunningTask
{
    /// <summary>
    /// State of a long running task as the client polls it.
    /// </summary>
    public enum LongRunningTaskStatus
    {
        NotStartedForBusyFolder,
        Running,
        Succeeded,
        Finished,
        FinishedSuccessfully,
        FinishedWithError,
        FinishedWithErrors,
        PartialFinished,
        Completed,
        CompletedWithIssues,
        Failed,
        Aborted
    }
}
