namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    /// <summary>
    /// Why an item of a batch update was not (fully) processed.
    /// </summary>
    public enum BatchItemUpdateIssueDetailsType
    {
        NotPresentInDb,
        ItemNotFound,
        AlreadyLocked,
        ItemMismatchesUpdateSpecifications,
        ItemInOtherProject,
        DeletedInOtherSession,
        ObjectInRecycleBin,
        PermissionIssue,
        PermissionDenied,
        NotPermittedToUpdateItem,
        FinalizeTestExecutionNotPermitted,
        DialogFilterCheckFailed,
        FieldConversionIssue,
        BulkExecutionTestCaseHasNoSteps
    }
}
