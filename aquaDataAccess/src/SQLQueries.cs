namespace aqua.DataAccess
{
    /// <summary>
    /// Shared HQL/SQL fragments and statements. Named parameters are bound by the callers, and the
    /// fragments are concatenated into complete statements.
    /// </summary>
    public class SQLQueries
    {
        /// <summary>
        /// Start and End wrap caller-inserted set clauses. The version increment goes first, so any
        /// column assignment that follows must begin with a comma.
        /// </summary>
        public const string ClearColumnsByObjectTypeAndProjectStart = @"update BaseObject set version=version+1 ";
        /// <summary>
        /// projectIds is bound as a list, which the IN clause allows.
        /// </summary>
        public const string ClearColumnsByObjectTypeAndProjectEnd = @" where ProjectId in (:projectIds) AND ObjectTypeId = :objectType ";
        public const string UpdateVersionForAllObjectsInProject = @"update BaseObject set version = version+1 where projectId = :projectId";

        /// <summary>
        /// Ends a "set &lt;column&gt;" clause, so the caller must put the column name directly
        /// before it.
        /// </summary>
        public const string UpdateColumnsByProject = @" = null where ProjectId = :projectId";
        /// <summary>
        /// Uses "=" with the parameter name projectIds, so only a single value can be bound here.
        /// It is not the list form used in ClearColumnsByObjectTypeAndProjectEnd.
        /// </summary>
        public const string UpdateColumnsByObjectTypeAndProject = @" = null where ProjectId = :projectIds AND ObjectTypeId = :objectType ";

        // Switch Template
        public const string ClearProjectTemplateMappingForProject = @"delete FieldValueMapping where TargetProjectId= :targetProjectId ";
        /// <summary>
        /// %TargetProjectId% and %SourceColumn% are text placeholders that are replaced before
        /// execution, not bound parameters. If there is no mapping for the source value, the row
        /// with SourceFieldValueId=0 is used as the fallback.
        /// </summary>
        public const string SwitchProjectTemplateSelectNewValue = @"=(select TargetFieldValueId from FieldValueMapping where TargetProjectId = %TargetProjectId% AND (SourceFieldValueId = %SourceColumn% OR (NOT EXISTS(select * from FieldValueMapping where TargetProjectId = %TargetProjectId% AND SourceFieldValueId = %SourceColumn% ) AND SourceFieldValueId=0))) ";
        /// <summary>
        /// Left open on purpose. The caller appends the project id and the closing parenthesis.
        /// </summary>
        public const string SwitchProjectTemplateFilter = @"WHERE Id in (select Id from BaseObject where projectid=";

        //TestCase
        //Purpose: Update all necessary properties for a test case when the test case
        //         gets executed.
        //Usage:   :id                  Id of the test case, should execution be set on.
        //         :status              Status of the execution.
        //         :hasAttachment       True if the test job execution has attachments otherwise false.
        //         :finalized           True if finalization is done.
        //         :date                Date of execution.
        public const string UpdateLastExecutionOfTestCase = @"UPDATE TestCase SET LastExecutionDate=:date, LastExecutionStatus=:status, LastExecutionHasAttachment=:hasAttachment, LastExecutionIsFinalized=:finalized, LastExecutionId=:tjeId, LastExecutionAttachedLabels=:attachedLabels, LastExecutionTestedVersion=:testedVersion WHERE Id=:id";

        //TestCase
        //Purpose: Update the history of a test case.
        //Usage:   :id                  Id of the test case, with the history to update.
        //         :executionHistory    New history.            
        public const string UpdateExecutionHistoryOfTestCase = @"UPDATE TestCase SET ExecutionHistory=:executionHistory WHERE Id=:id";

        //TestJob
        //Purpose: Update the history of a test job.
        //Usage:   :id                  Id of the test job, with the history to update.
        //         :executionHistory    New history.            
        public const string UpdateExecutionHistoryOfTestJob = @"UPDATE TestJob SET TSExecutionHistory=:executionHistory WHERE Id=:id";

        //TestCase
        //Purpose: Update the test scenarios of a test case.
        //Usage:   :id                  Id of the test case, with the test scenarios to update.
        //         :testScenarios       New test scenarios.            
        public const string UpdateTestScenariosOfTestCase = @"UPDATE TestCase SET TestScenarios=:testScenarios WHERE Id=:id";

        //TestJob
        //Purpose: Update all necessary properties for a test job when the test case 
        //         is executed as member of a test scenario run.
        //Usage:   :id                  Id of the test job, should execution be set on.
        //         :status              Status of the execution.
        //         :hasAttachment       True if the test job execution has attachments otherwise false.
        //         :finalized           True if finalization is done.
        //         :date                Date of execution.
        public const string UpdateLastExecutionOfTestJob = @"UPDATE TestJob SET TSLastExecutionDate=:date, TSLastExecutionStatus=:status, TSLastExecutionHasAttachment=:hasAttachment, TSLastExecutionIsFinalized=:finalized, TSLastExecutionId=:tjeId WHERE Id=:id";

        //TestScenario
        //Purpose: Update all necessary properties for a test scenario when a test job
        //         is executed.
        //Usage:   :id                  Id of the test scenario, should execution be set on.
        //         :date                Date of execution.
        //         :numTJNotRun         TestJobs, that has not been run.
        //         :numTJNotCompleted   TestJobs, executed but not completed.
        //         :numTJPassed         TestJobs, that passed.
        //         :numTJFailed         TestJobs, that failed.
        //         :numTJBlocked        TestJobs, that have been blocked.
        //         :numTJNotApplicable  TestJobs, that have been classified as not applicable.
        public const string UpdateLastExecutionOfTestScenario = @"UPDATE TestScenario SET LastExecutionDate=:date, LastExecutionStatus=:status, NumTJNotRun=:numTJNotRun, NumTJNotCompleted=:numTJNotCompleted, NumTJPassed=:numTJPassed, NumTJFailed=:numTJFailed, NumTJBlocked=:numTJBlocked, NumTJNotApplicable=:numTJNotApplicable WHERE Id=:id";

        //ProjectDataManager
        //Purpose: Raises the project template version for a project template. 
        //         Should be applied after modification of a project template,
        //         which means in AqBase then after saving the project template in DataAccess.ProjectTemplateDM.
        //Usage:   <projectTemplateId>: Id of the project template, on which modification apllied.
        public const string IncreaseProjectTemplateVersionForTemplateId = "update Project set ProjectTemplateVersion = ProjectTemplateVersion + 1 where ProjectTemplateId = :projectTemplateId";

        //BasoObjectManager
        //Purpose: Increase OperationNumber counter by 1
        //         If the counter's value is null then value is set to 1
        //Usage:   :id : Id of object.
        public const string UpdateOperationNumberForObject = @"update BaseObject set OperationNumber=(case when OperationNumber is null then 0 else OperationNumber end)+1 where id = :id";

        //BasoObjectManager
        //Purpose: Increase OperationNumber counter by 1, set the LastModified field
        //         If the counter's value is null then value is set to 1
        //Usage:   :id : Id of object.
        public const string UpdateOperationNumberAndSetLastModifiedForObject = @"update BaseObject set OperationNumber=(case when OperationNumber is null then 0 else OperationNumber end)+1, LastModified=:lastModified where id = :id";

        //BasoObjectManager
        //Purpose: Increase SubOperationNumber counter by 1
        //         If the counter's value is null then value is set to 1
        //Usage:   :id : Id of object.
        public const string UpdateSubOperationNumberForObject = @"update BaseObject set SubOperationNumber=(case when SubOperationNumber is null then 0 else SubOperationNumber end)+1 where id = :id";

        //BasoObjectManager
        //Purpose: Update the next baseobject id for an objject id
        //         
        //Usage:   :id : Id of object.
        public const string UpdateNextVersionBaseObjectIdForObject = @"update BaseObject set NextVersionBaseObjectId=:nextVersionBaseObjectId where id=:id";

        //ScheduleDataManager
        //Purpose: Update TestScenario field HasSchedules
        //Usage:   :id Id of TestScenario object.
        public const string UpdateHasSchedulesForTestScenarioObject = @"update TestScenario set HasSchedules=:hasSchedules where id = :id";

        //SyncModuleConfigurationDataManager
        //Purpose: Update property LastRemoteSync
        //Usage:   :id : Id of SyncModuleConfiguration. :lastRemoteSync: lastRemoteSync.
        public const string UpdateLastRemoteSyncForSyncModuleConfiguration = @"update SyncModuleConfiguration set LastRemoteSync=:lastRemoteSync where id = :id";

        //SyncModuleConfigurationDataManager
        //Purpose: Update property LastLocalSync
        //Usage:   :id : Id of SyncModuleConfiguration. :lastLocalSync: lastLocalSync.
        public const string UpdateLastLocalSyncForSyncModuleConfiguration = @"update SyncModuleConfiguration set LastLocalSync=:lastLocalSync where id = :id";

        //SyncModuleConfigurationDataManager
        //Purpose: Update property Status
        //Usage:   :id : Id of SyncModuleConfiguration. :status: status.
        public const string UpdateStatusForSyncModuleConfiguration = @"update SyncModuleConfiguration set Status=:status where id = :id";

        //SyncHistoryEntryDataManager
        //Purpose: Update property Resolved
        //Usage:   :siid : Id of SyncItem.
        public const string ResolveSyncHistoryEntriesForSyncItems = @"UPDATE SyncHistoryEntry set Resolved=1 where SyncItemId=:siid";

        //SyncHistoryEntryDataManager
        //Purpose: Update property Resolved
        //Usage:   :smid : Id of SyncModule.
        public const string ResolveSyncHistoryEntriesForSyncModules = @"UPDATE SyncHistoryEntry set Resolved=1 where SyncModuleId=:smid and SyncItemId is null";

        //Purpose: Mark FailedSynchronizationItem as to be merged in the next synchronization with RequirementSpecifiaction
        //         setting forceMerge flag to true
        //Usage:   :ids: Ids of FailedSynchronizationItems
        public const string ForceMergeOfFailedSynchronizationItems = @"UPDATE FailedSynchronizationItem set ForceMerge=1 where Id in (:ids)";

        /// <summary>
        /// ids is bound as a list, and status sets ModuleSpecificStatus on every listed SyncItem.
        /// </summary>
        public const string SetModuleSpecificStatusOfSyncItems = @"UPDATE SyncItem set ModuleSpecificStatus=:status where Id in (:ids)";
    }
}
