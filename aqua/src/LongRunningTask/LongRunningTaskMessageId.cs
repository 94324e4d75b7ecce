namespace aqua.LongRunningTask
{
    /// <summary>
    /// Ids of the messages a long running task reports; the client shows the text for the id. Suffixes name the
    /// values the text takes: _F a folder, _T a total, _of_T "x of total".
    /// </summary>
    public static class LongRunningTaskMessageId
    {
        public const string requestingArchiveFileFailed = "requestingArchiveFileFailed";
        public const string ImportFileIsIncorrect = "ImportFileIsIncorrect";
        public const string ImportInternalError = "ImportInternalError";
        public const string LROperationFailed = "LROperationFailed";
        public const string TaskExecutionFailedExMsgWithoutDetails = "TaskExecutionFailedExMsgWithoutDetails";
        public const string Progress__Copying_F = "Progress__Copying_F";
        public const string Failure__Executed_F_of_T = "Failure__Executed_F_of_T";
        public const string Failure__Moved_F_of_T = "Failure__Moved_F_of_T";
        public const string Warning__SourceFolderStillHasElements_T = "Warning__SourceFolderStillHasElements_T";
    }
}
