namespace aqua.BusinessLogic.ServerSide.LongRunningTask.Import
{
    /// <summary>
    /// The steps of an import from file, in the order they run.
    /// </summary>
    public enum ImportLongRunningTaskPhase
    {
        Initializing,
        ImportRequirements,
        ImportDefects,
        ImportTestCases,
        ImportTestScenarios,
        CreateDependencies,
        CreateTestJobs,
        CreateHierarchyRelations,
        Finalizing,
        Finished
    }
}
