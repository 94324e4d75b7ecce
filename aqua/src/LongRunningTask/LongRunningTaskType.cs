/*
 * Enumerates the kinds of background task the server runs, from export and import through bulk
 * item operations in a project to test execution work.
 */
namespace aqua.LongRunningTask
{
    /// <summary>
    /// The kinds of long running tasks the server runs in the background.
    /// </summary>
    public enum LongRunningTaskType
    {
        Export,
        Import,
        /// <summary>
        /// Each ...ByItemList member here has a ...ByFilter counterpart naming the same operation.
        /// </summary>
        CopyItemsInProjectByItemList,
        CopyItemsInProjectByFilter,
        MoveItemsInProjectByItemList,
        MoveItemsInProjectByFilter,
        ArchiveItemsByItemList,
        ArchiveItemsByFilter,
        DeleteItemsByItemList,
        DeleteItemsByFilter,
        UpdateItemsPropertiesByItemList,
        UpdateItemsPropertiesByFilter,
        DeleteProjectFolder,
        MoveFolderToDifferentProject,
        BulkExecutions,
        FinalizeTestJobExecutions,
        AbortTestJobExecutions,
        ProcessAutomatedTestScenarioExecutionTask,
        AUTOMATED_TEST_SCENARIO_EXECUTION_RESUME,
        RecalculateTestCaseTestScenarios
    }
}
