-- PostgreSQL schema of the server database: the tables of the NHibernate mappings
-- (aquaDataAccess src/Mappings/*.hbm.xml) and of the SQL that the code issues directly.
-- Names are unquoted (PostgreSQL folds them to lower case, as it does in the queries), except
-- reserved words, which NHibernate quotes (hbm2ddl.keywords=auto-quote in hibernate.cfg-postgres.xml).
-- Apply to an empty database, then seed-postgres.sql.

create table AgentServerBase (
    Id serial,
    ProjectId int4,
    Name text,
    Code text,
    primary key (Id)
    );

create table AgentServerPool (
    Id int4 not null,
    primary key (Id)
    );

create table SingleAgentServer (
    Id int4 not null,
    SupportedType int4,
    AgentServerPool_Id int4,
    primary key (Id)
    );

create table BaseObject (
    Id serial,
    Description text,
    PlainTextDescription text,
    PlainTextDescriptionInitialized boolean,
    CustomText00 text,
    CustomPlainText00 text,
    CustomText01 text,
    CustomPlainText01 text,
    CustomText02 text,
    CustomPlainText02 text,
    CustomText03 text,
    CustomPlainText03 text,
    CustomText04 text,
    CustomPlainText04 text,
    HasAttachment boolean,
    EstimatedTimeSpanTimeUnit int4,
    ActualTimeSpanTimeUnit int4,
    Name text,
    ObjectTypeId int4,
    ProjectId int4,
    ProjectFolderId int4,
    InRecycleBin boolean,
    Archived boolean,
    Version int4,
    OperationNumber int4,
    SubOperationNumber int4,
    LastModified timestamp,
    DateCreated timestamp,
    CustomOrder int8,
    Guid text,
    Sprint_Id int4,
    Status int4,
    ItemVersion int4,
    Owner_Id int4,
    AssignedTo_Id int4,
    HasDependency boolean,
    HasNotification boolean,
    SyncStatus int4,
    ReqPersDataMigr boolean,
    NextVersionBaseObjectId int4,
    HierarchyStatus int4,
    LastEditorId int4,
    primary key (Id)
    );

create table Defect (
    Id int4 not null,
    HasMindMap boolean,
    FoundBuild text,
    ImplementedIn text,
    primary key (Id)
    );

create table Requirement (
    Id int4 not null,
    ParentId int4,
    HasTestCoverage boolean,
    ChildPosition int4,
    HasMindMap boolean,
    LinkedTestCases text,
    LinkedTestScenarios text,
    UmlDiagrams text,
    ImplementedIn text,
    ValidFor text,
    primary key (Id)
    );

create table Script (
    Id int4 not null,
    ProcessBuildingBlock_Id int4,
    Technology int4,
    HasMindMap boolean,
    primary key (Id)
    );

create table TestCase (
    Id int4 not null,
    ExecutionDefaults_Id int4,
    HasVariables boolean,
    HasMindMap boolean,
    ValidFor text,
    HistoryParentId int4,
    RequiredAgents text,
    SupportsAutomaticExecution int4,
    AutomaticExecutionSupportPercentage int4,
    LastExecutionDate timestamp,
    LastExecutionStatus int4,
    LastExecutionHasAttachment boolean,
    LastExecutionIsFinalized boolean,
    LastExecutionId int4,
    LastExecutionTestedVersion text,
    LastExecutionAttachedLabels text,
    ExecutionHistory text,
    TestScenarios text,
    VarMigrationStatus int4 not null default 0,
    primary key (Id)
    );

create table TestCaseTestData (
    TestCaseId int4 not null,
    TestDataId int4 not null
    );

create table TestScenario (
    Id int4 not null,
    HasSchedules boolean,
    HasMindMap boolean,
    NumberOfTestJobs int4,
    Testers text,
    LastExecutionDate timestamp,
    LastExecutionStatus int4,
    NumTJNotRun int4,
    NumTJNotCompleted int4,
    NumTJPassed int4,
    NumTJFailed int4,
    NumTJBlocked int4,
    NumTJNotApplicable int4,
    primary key (Id)
    );

create table AquaUserToken (
    Id serial,
    UserId int4,
    Token text,
    ExpiresAt timestamp,
    primary key (Id)
    );

create table AttachedScriptFile (
    Id serial,
    FileName text,
    Data bytea,
    primary key (Id)
    );

create table ObjectLock (
    ObjectId int4 not null,
    Owner_Id int4,
    SessionKey text,
    StartTime timestamp,
    TouchTime timestamp,
    primary key (ObjectId)
    );

create table ProjectPlanLock (
    ProjectPlanId int4 not null,
    Owner_Id int4,
    SessionKey text,
    StartTime timestamp,
    TouchTime timestamp,
    primary key (ProjectPlanId)
    );

create table ReportDefinitionLock (
    ReportDefinitionId int4 not null,
    Owner_Id int4,
    SessionKey text,
    StartTime timestamp,
    TouchTime timestamp,
    primary key (ReportDefinitionId)
    );

create table TestJobExecutionLock (
    TestJobExecutionId int4 not null,
    Owner_Id int4,
    SessionKey text,
    StartTime timestamp,
    TouchTime timestamp,
    primary key (TestJobExecutionId)
    );

create table CopyJob (
    Id serial,
    Status int4,
    Initiator_Id int4,
    SourceProjectId int4,
    SourceProjectFolderId int4,
    TargetProjectId int4,
    TargetProjectFolderId int4,
    FolderMappingXml text,
    ProcessingStateXml text,
    Interactive boolean,
    RecreateDependenciesInCopyJob boolean,
    primary key (Id)
    );

create table ProjectConfigElement (
    Id serial,
    CustomerId int4,
    ProjectId int4,
    Path text,
    Type int4,
    Data bytea,
    Compressed boolean,
    primary key (Id)
    );

create table NotificationTask (
    Id serial,
    ObjectId int4,
    ObjectTypeId int4,
    Editor_Id int4,
    NotificationEventType int4,
    Subject text,
    Body text,
    DataJSON text,
    primary key (Id)
    );

create table LoginIncident (
    Id serial,
    CustomerId int4,
    UserId int4,
    OccurrenceDate timestamp,
    LoginSuccessfull boolean,
    ReasonCode int4,
    ReasonData text,
    ClientId text,
    ClientType int4,
    Relogin boolean,
    primary key (Id)
    );

create table ChartDefinition (
    Id serial,
    ObjectTypeId int4,
    XAxisProperty text,
    GroupByProperty text,
    FilterExpression text,
    FilterDisplay text,
    UserViewId int4,
    AdditionalOptions bytea,
    primary key (Id)
    );

create table DashboardChartDefinition (
    Id int4 not null,
    Title text,
    BasedOnGalleryChartDefinition_Id int4,
    DashboardDefinition_Id int4,
    ChartColumn int4,
    ChartRow int4,
    primary key (Id)
    );

create table GalleryChartDefinition (
    Id int4 not null,
    OwnerId int4,
    ProjectId int4,
    IsPublic boolean,
    IsFavorite boolean,
    primary key (Id)
    );

create table ConfigData (
    Id serial,
    CustomerId int4,
    ProjectId int4,
    OwnerUserId int4,
    RefId int4,
    DataPath text,
    Label text,
    LocalData text,
    ExternalData bytea,
    Locked boolean,
    LastModified timestamp,
    LastModifiedBy int4,
    primary key (Id)
    );

create table ConversionConfiguration (
    Id serial,
    SourceProjectId int4,
    TargetProjectId int4,
    CultureForFormats text,
    CultureForTexts text,
    primary key (Id)
    );

create table Customer (
    Id serial,
    Name text,
    Account text,
    DatabaseSuffix text,
    UseExternalAttachmentStorage boolean,
    CustomerStatus int4,
    IsTemporarilyDisabled boolean,
    primary key (Id)
    );

create table CustomerUserAssignment (
    Id serial,
    CustomerId int4,
    User_Id int4,
    Role_Id int4,
    primary key (Id)
    );

create table DashboardDefinition (
    Id serial,
    ProjectId int4,
    UserId int4,
    ChartsColumns int4,
    ChartsRows int4,
    primary key (Id)
    );

create table DashboardNG (
    Id serial,
    Title text,
    Size text,
    Owner_Id int4,
    DateCreated timestamp,
    LastModified timestamp,
    primary key (Id)
    );

create table DashboardNGFavourite (
    Id serial,
    DashboardNGId int4,
    UserId int4,
    primary key (Id)
    );

create table DashboardNGShareProject (
    Id serial,
    DashboardNGId int4,
    ProjectId int4,
    RoleId int4,
    primary key (Id)
    );

create table DashboardNGWidget (
    Id serial,
    DashboardNGId int4,
    Type text,
    Position int4,
    ProjectId int4,
    FolderId int4,
    "Recursive" boolean,
    Model text,
    primary key (Id)
    );

create table DatabaseConnection (
    Id serial,
    ProjectId int4,
    Name text,
    InRecycleBin boolean,
    IsMigrated boolean,
    ConnectionDataXml text,
    ConnectionData bytea,
    primary key (Id)
    );

create table Dependency (
    Id serial,
    ItemA_Id int4,
    ItemB_Id int4,
    DependencyTypeId int4,
    primary key (Id)
    );

create table DiagramDefinition (
    Id serial,
    Version int4,
    Definition text,
    ParentElement_Id int4,
    primary key (Id)
    );

create table DocumentRepositoryItem (
    Id serial,
    CustomerId int4,
    ProjectId int4,
    HostedFile_Id int4,
    primary key (Id)
    );

create table ExecutionDataAttribute (
    Id serial,
    ProcessElementExecutionId int4,
    TestStepExecutionId int4,
    TestJobExecutionId int4,
    AttrName text,
    AttrType text,
    AttrValue text,
    DateModified timestamp,
    primary key (Id)
    );

create table ExecutionLogMessage (
    Id serial,
    ProcessElementExecutionId int4,
    OccurrenceTime timestamp,
    Type int4,
    Message text,
    primary key (Id)
    );

create table ExportOptions (
    Id serial,
    ProjectId int4,
    Name text,
    FolderId int4,
    "Recursive" boolean,
    CultureName text,
    DefaultExportFileFormat int4,
    ExportRequirement boolean,
    ExportDefect boolean,
    ExportTestCase boolean,
    ExportTestScenario boolean,
    IncludeHeader boolean,
    IncludeFieldName boolean,
    ExportRTFData boolean,
    ShowDate boolean,
    ShowProjectName boolean,
    ShowUserName boolean,
    ShowExportSetting boolean,
    ShowNumberOfExportedItems boolean,
    ShowCultureName boolean,
    ShowFreeText boolean,
    FreeText text,
    DataLostDuringExport boolean,
    EnclosureProperties bytea,
    TestStepProperties bytea,
    TestJobsProperties bytea,
    primary key (Id)
    );

create table ExportField (
    Id serial,
    FieldKind text,
    ObjectType int4,
    DisplayName text,
    Name text,
    SpecialFieldType int4,
    ExportOptions_Id int4,
    FieldIndex int4,
    primary key (Id)
    );

create table FailedSynchronizationItem (
    Id serial,
    SynchronizationMarker timestamp,
    Direction int4,
    LastFailedSyncTime timestamp,
    Retry boolean,
    ObjectId text,
    SynchronizationModuleName text,
    ForceMerge boolean,
    primary key (Id)
    );

create table FieldRules (
    Id serial,
    ProjectTemplateId int4,
    ObjectTypeId int4,
    primary key (Id)
    );

create table FieldValue (
    Id serial,
    Name text,
    Position int4,
    Deleted boolean,
    AgileStatusIsAccepting boolean,
    AgileStatusHideInBacklog boolean,
    primary key (Id)
    );

create table FolderNotificationRule (
    Id serial,
    ProjectId int4,
    FolderId int4,
    "Recursive" boolean,
    Scope int4,
    CreatedByUserId int4,
    AcceptedStatuses text,
    OwnerUserId int4,
    FilterType int4,
    EventType int4,
    IgnoreIfOwnerAction boolean,
    primary key (Id)
    );

create table FormerVariableSet (
    Id serial,
    primary key (Id)
    );

create table GalleryChartDefinitionFavorite (
    Id serial,
    GalleryChartDefinitionId int4,
    OwnerId int4,
    ProjectId int4,
    primary key (Id)
    );

create table HistoryEntry (
    Id serial,
    ObjectId int4,
    ObjectTypeId int4,
    Version int4,
    "TimeStamp" timestamp,
    UserId int4,
    SystemChange boolean,
    ReqPersDataMigr boolean,
    ChangedElementsXml text,
    primary key (Id)
    );

create table HostedFile (
    Id serial,
    Data bytea,
    FileExtension text,
    IsCompressed boolean,
    IsSearchable boolean,
    IsFileTypeSearchable boolean,
    PlainText text,
    UploadBlobId uuid,
    FileName text,
    FileSize int8,
    FileDate timestamp,
    aquaBaseObject_Id int4,
    TestJobExecution_Id int4,
    BlobId uuid,
    primary key (Id)
    );

create table ImportSettings (
    Id serial,
    ProjectId int4,
    ProjectFolderId int4,
    CultureName text,
    UseFirstLineAsHeader boolean,
    StartRowNumber int4,
    IgnoreIncorrectRow boolean,
    ImportRequirement boolean,
    RequirementWorkSheet bytea,
    ImportFieldsRequirement bytea,
    RequirementImportKey text,
    ImportDefect boolean,
    DefectWorkSheet bytea,
    ImportFieldsDefect bytea,
    DefectImportKey text,
    ImportTestCase boolean,
    TestCaseWorkSheet bytea,
    ImportFieldsTestCase bytea,
    TestCaseImportKey text,
    ImportTestScenario boolean,
    TestScenarioWorkSheet bytea,
    ImportFieldsTestScenario bytea,
    TestScenarioImportKey text,
    primary key (Id)
    );

create table InfoCenterItem (
    Id serial,
    Version int4,
    ProjectId int4,
    LangId text,
    Priority int4,
    HashCode text,
    Content text,
    ValidFrom timestamp,
    ExpiryDate timestamp,
    primary key (Id)
    );

create table IntegrationConfig (
    Id serial,
    Version int4,
    CustomerId int4,
    ProjectId int4,
    primary key (Id)
    );

create table ItemDescription (
    Id serial,
    Version int4,
    ProjectId int4,
    ProjectFolderId int4,
    ItemType int4,
    Content text,
    primary key (Id)
    );

create table ItemNameDict (
    Id serial,
    primary key (Id)
    );

create table ItemSimpleHistory (
    Id serial,
    ItemId int4,
    CreationDate timestamp,
    SprintId int4,
    InRecycleBin boolean,
    Status int4,
    Points decimal(19,5),
    primary key (Id)
    );

create table Label (
    Id serial,
    Version int4,
    ProjectId int4,
    Name text,
    TypeMask int4,
    primary key (Id)
    );

create table LabelReference (
    Id serial,
    Name text,
    IsSuperLabel boolean,
    TestJob_Id int4,
    primary key (Id)
    );

create table LongStringData (
    Id serial,
    Data text,
    UniqueHashcode text,
    primary key (Id)
    );

create table MindMap (
    Id serial,
    aquaBaseObject_Id int4,
    primary key (Id)
    );

create table MindMapLink (
    Id serial,
    Content text,
    MindMap_Id int4,
    primary key (Id)
    );

create table MindMapObject (
    Id serial,
    Content text,
    MindMap_Id int4,
    primary key (Id)
    );

create table Notification (
    Id serial,
    NotificationType int4,
    Recipient_Id int4,
    Subject text,
    Body text,
    ValidFrom timestamp,
    RetryCount int4,
    primary key (Id)
    );

create table NotificationTemplate (
    Id serial,
    EventType int4,
    CultureName text,
    Subject text,
    Body text,
    MaxNameLength int4,
    ProjectTemplate_Id int4,
    primary key (Id)
    );

create table ObjectNotificationRule (
    Id serial,
    ObjectId int4,
    CreatedByUserId int4,
    ProjectId int4,
    Scope int4,
    OwnerUserId int4,
    FilterType int4,
    EventType int4,
    IgnoreIfOwnerAction boolean,
    primary key (Id)
    );

create table OperationLog (
    Id serial,
    CustomerId int4,
    ProjectId int4,
    FolderId int4,
    FolderPath text,
    OperationUserId int4,
    OperationDateUTC timestamp,
    Category text,
    Details text,
    primary key (Id)
    );

create table Post (
    Id serial,
    Version int4,
    BaseObjectId int4,
    PostNumber int4,
    Content text,
    ContentPlainText text,
    Creator_Id int4,
    LastEditorId int4,
    DateCreated timestamp,
    DateModified timestamp,
    Deleted boolean,
    primary key (Id)
    );

create table PostMention (
    Id serial,
    Post_Id int4,
    User_Id int4,
    Status int4,
    primary key (Id)
    );

create table ProcessElement (
    Id serial,
    Historized boolean,
    RevisionGuid text,
    Description text,
    ParentBuildingBlock_Id int4,
    primary key (Id)
    );

create table DatabaseProcessElement (
    Id int4 not null,
    Query text,
    Connection_Id int4,
    primary key (Id)
    );

create table ProcessBuildingBlock (
    Id int4 not null,
    primary key (Id)
    );

create table SimpleProcessBuildingBlock (
    Id int4 not null,
    ProcessElement_Id int4,
    primary key (Id)
    );

create table ShellProcessElement (
    Id int4 not null,
    ScriptContent text,
    Profile text,
    primary key (Id)
    );

create table UnixShellProcessElement (
    Id int4 not null,
    primary key (Id)
    );

create table PowerShellProcessElement (
    Id int4 not null,
    primary key (Id)
    );

create table JenkinsProcessElement (
    Id int4 not null,
    primary key (Id)
    );

create table QTPProcessElement (
    Id int4 not null,
    ScriptName text,
    LocalSvnPath text,
    primary key (Id)
    );

create table UFTProcessElement (
    Id int4 not null,
    ScriptName text,
    LocalSvnPath text,
    primary key (Id)
    );

create table JMeterProcessElement (
    Id int4 not null,
    JMXFile_Id int4,
    AggregationPeriod int4,
    NumberOfInstances int4,
    primary key (Id)
    );

create table JMeterDataFile (
    Id serial,
    Name text,
    Data bytea,
    JMeterProcessElement_Id int4,
    primary key (Id)
    );

create table RanorexProcessElement (
    Id int4 not null,
    primary key (Id)
    );

create table RanorexScriptFile (
    Id serial,
    FileName text,
    FileType int4,
    IsUsedInProject boolean,
    CompilationOptions bytea,
    Reference text,
    Content bytea,
    RanorexProcessElement_Id int4,
    primary key (Id)
    );

create table SoapUIProcessElement (
    Id int4 not null,
    primary key (Id)
    );

create table SoapUIProcessElementFile (
    Id serial,
    FileName text,
    IsMainFile boolean,
    Content bytea,
    SoapUIProcessElement_Id int4,
    primary key (Id)
    );

create table ProcessElementExecution (
    Id serial,
    Version int4,
    Status int4,
    ProcessingElementId int4,
    TestJobExecution_Id int4,
    TestStepExecutionId int4,
    LastStatusUpdate timestamp,
    primary key (Id)
    );

create table ExecutionAgentUsed (
    Id serial,
    AgentId int4,
    AgentCode text,
    AgentUsed text,
    ProcessElementExecution_Id int4,
    primary key (Id)
    );

create table LoadTestProcessElementExecution (
    Id int4 not null,
    AggregationPeriod int4,
    TestStartTime timestamp,
    PartIndex int4,
    PartCount int4,
    primary key (Id)
    );

create table DatabaseProcessElementExecution (
    Id int4 not null,
    primary key (Id)
    );

create table ShellProcessElementExecution (
    Id int4 not null,
    primary key (Id)
    );

create table UnixShellProcessElementExecution (
    Id int4 not null,
    primary key (Id)
    );

create table PowerShellProcessElementExecution (
    Id int4 not null,
    primary key (Id)
    );

create table JenkinsProcessElementExecution (
    Id int4 not null,
    primary key (Id)
    );

create table QTPProcessElementExecution (
    Id int4 not null,
    primary key (Id)
    );

create table UFTProcessElementExecution (
    Id int4 not null,
    primary key (Id)
    );

create table RanorexProcessElementExecution (
    Id int4 not null,
    primary key (Id)
    );

create table SoapUIProcessElementExecution (
    Id int4 not null,
    primary key (Id)
    );

create table PEIncomingQueue (
    Id serial,
    Sender text,
    Receiver text,
    Status int4,
    AssignedId text,
    InsertDate timestamp,
    Retries int4,
    ContentType text,
    KeyId int4,
    Content bytea,
    primary key (Id)
    );

create table PEOutgoingQueue (
    Id serial,
    Sender text,
    Receiver text,
    Status int4,
    AssignedId text,
    InsertDate timestamp,
    Retries int4,
    ContentType text,
    KeyId int4,
    Content bytea,
    primary key (Id)
    );

create table Project (
    Id serial,
    Name text,
    CustomerId int4,
    ProjectType int4,
    ProjectTemplateId int4,
    ProjectSubTemplates bytea,
    ProjectTreeVersion int4,
    ProjectUsersVersion int4,
    ProjectSubTemplatesVersion int4,
    ProjectTemplateVersion int4,
    primary key (Id)
    );

create table ProjectFolder (
    Id serial,
    ProjectId int4,
    Name text,
    ParentProjectFolderId int4,
    primary key (Id)
    );

create table ProjectFavourite (
    Id serial,
    UserId int4,
    ProjectId int4,
    primary key (Id)
    );

create table ProjectFolderFavourite (
    Id serial,
    UserId int4,
    ProjectId int4,
    FolderId int4,
    Label text,
    primary key (Id)
    );

create table ProjectPlan (
    Id serial,
    Version int4,
    Name text,
    Description text,
    Project_Id int4,
    ProjectFolderId int4,
    Status int4,
    Owner_Id int4,
    DateCreated timestamp,
    LastModified timestamp,
    InRecycleBin boolean,
    primary key (Id)
    );

create table ProjectPlanActivity (
    Id serial,
    Version int4,
    ProjectPlan_Id int4,
    Name text,
    Sorting int4,
    Indentation int4,
    BaseObject_Id int4,
    SynchronizationInfo bytea,
    Resource_Id int4,
    "Start" timestamp,
    "End" timestamp,
    ActualStart timestamp,
    ActualEnd timestamp,
    ActualProgress decimal(19,5),
    WorkPerformed decimal(19,5),
    ReportedWorkItems text,
    Notes text,
    StageGateRole int4,
    primary key (Id)
    );

create table ProjectPlanSynchronizationQueueItem (
    Id serial,
    HistoryEntryId int4,
    ProjectPlanId int4,
    ValidFrom timestamp,
    RetryCount int4,
    primary key (Id)
    );

create table ProjectSubTemplate (
    Id serial,
    ProjectId int4,
    FolderId int4,
    primary key (Id)
    );

create table ProjectTemplate (
    Id serial,
    Version int4,
    OwnerProjectId int4,
    IsDefault boolean,
    RequirementTemplate_Id int4,
    TestCaseTemplate_Id int4,
    TestScenarioTemplate_Id int4,
    DefectTemplate_Id int4,
    ScriptTemplate_Id int4,
    TestJobExecutionTemplate_Id int4,
    ItemVersionFieldValueSet bytea,
    primary key (Id)
    );

-- The customization of one item type of a project template.
create table BaseObjectTemplate (
    Id serial,
    ObjectTypeId int4,
    StatusFieldValueSet bytea,
    ItemVersionFieldValueSet bytea,
    FieldValueSets bytea,
    CustomFields bytea,
    FieldTitles bytea,
    LayoutXmlData bytea,
    LayoutWebJSON text,
    primary key (Id)
    );

create table ProjectUserAssignment (
    Id serial,
    ProjectId int4,
    FolderId int4,
    User_Id int4,
    Role_Id int4,
    primary key (Id)
    );

create table Relation (
    Id serial,
    SourceType int4,
    TargetType int4,
    RelationType int4,
    TargetExtraInfo text,
    SourceExtraInfo text,
    SourceId text,
    TargetId text,
    primary key (Id)
    );

create table ReportDefinition (
    Id serial,
    Definition bytea,
    Version int4,
    ProjectId int4,
    Name text,
    Owner_Id int4,
    Private boolean,
    InRecycleBin boolean,
    primary key (Id)
    );

create table Role (
    Id serial,
    Name text,
    CustomerId int4,
    IsDefault boolean,
    AvailableInProject boolean,
    AvailableInCustomer boolean,
    Permissions text,
    PermVersion text,
    primary key (Id)
    );

create table ScheduledJob (
    Id serial,
    Schedule_Id int4,
    TestScenario_Id int4,
    ValidFrom timestamp,
    primary key (Id)
    );

create table ScreenShot (
    Id serial,
    Image bytea,
    FileName text,
    FileExtension text,
    CheckSum text,
    IsCompressed boolean,
    BlobId uuid,
    primary key (Id)
    );

create table BaseObjectScreenShot (
    aquaBaseObject_Id int4 not null,
    ScreenShot_Id int4 not null
    );

create table InfoCenterItemScreenShot (
    InfoCenterItem_Id int4 not null,
    ScreenShot_Id int4 not null
    );

create table ItemDescriptionScreenShot (
    ItemDescription_Id int4 not null,
    ScreenShot_Id int4 not null
    );

create table PostScreenShot (
    Post_Id int4 not null,
    ScreenShot_Id int4 not null
    );

create table TestJobExecutionScreenShot (
    TestJobExecution_Id int4 not null,
    ScreenShot_Id int4 not null
    );

create table TestStepScreenShot (
    TestStep_Id int4 not null,
    ScreenShot_Id int4 not null
    );

create table Sprint (
    Id serial,
    Name text,
    ProjectId int4,
    "Start" timestamp,
    "End" timestamp,
    Active boolean,
    InRecycleBin boolean,
    primary key (Id)
    );

create table SyncHistoryEntry (
    Id serial,
    SyncModuleId int4,
    SyncItemId int4,
    LocalItemId text,
    RemoteItemId text,
    Status int4,
    LogMessage text,
    LogHash text,
    FirstTime timestamp,
    LastTime timestamp,
    Resolved boolean,
    Notified boolean,
    primary key (Id)
    );

create table SynchronizationModuleState (
    SynchronizationModuleName text not null,
    LastSynchronizationLocalMarker timestamp,
    LastSynchronizationRemoteMarker timestamp,
    AutoMerge boolean,
    primary key (SynchronizationModuleName)
    );

create table SyncItem (
    Id serial,
    SyncModuleConfigurationId int4,
    LocalId text,
    RemoteId text,
    RemoteKey text,
    PushLocalModifiedDate timestamp,
    PushRemoteModifiedDate timestamp,
    PullLocalModifiedDate timestamp,
    PullRemoteModifiedDate timestamp,
    SyncStatus int4,
    ModuleSpecificStatus int4,
    SyncDataXml text,
    LastErrorMessage text,
    Deleted boolean,
    primary key (Id)
    );

create table SyncModuleConfiguration (
    Id serial,
    Status int4,
    SyncModuleType_Id int4,
    Active boolean,
    Deleted boolean,
    CustomerId int4,
    FolderId int4,
    SyncInterval int4,
    Version int4,
    ProjectId int4,
    LastLocalSync timestamp,
    LastRemoteSync timestamp,
    ConfigurationXml text,
    Name text,
    primary key (Id)
    );

create table SyncModuleType (
    Id serial,
    Name text,
    TypeDescriptor text,
    LegacyMode boolean,
    primary key (Id)
    );

create table SyncQueueItem (
    Id serial,
    SyncModuleConfigurationId int4,
    RemoteId text,
    primary key (Id)
    );

create table TemporaryUpload (
    Id uuid not null,
    FileName text,
    FileSize int8,
    CreatorUserId int4,
    CreatedAt timestamp,
    StorageType int4,
    primary key (Id)
    );

create table TestCaseExecutionDefaults (
    Id serial,
    TestCaseId int4,
    ValueSet text,
    CustomFieldsJSON text,
    primary key (Id)
    );

create table TestData (
    Id serial,
    Data bytea,
    Version int4,
    Type int4,
    DateCreated timestamp,
    Creator_Id int4,
    LastModified timestamp,
    LastModifiedBy_Id int4,
    OwnerItemId int4,
    Deleted boolean,
    DataChecksum text,
    ValueSetsJSON text,
    VariablesJSON text,
    primary key (Id)
    );

create table TestJob (
    Id serial,
    TestScenario_Id int4,
    TestCase_Id int4,
    IndexInTestScenario int4,
    Tester_Id int4,
    TestedVersion text,
    AgentToUse text,
    ValueSetKey text,
    CustomFieldsJSON text,
    TSLastExecutionDate timestamp,
    TSLastExecutionStatus int4,
    TSLastExecutionHasAttachment boolean,
    TSLastExecutionIsFinalized boolean,
    TSLastExecutionId int4,
    TSExecutionHistory text,
    primary key (Id)
    );

create table TestJobExecution (
    Id serial,
    Guid uuid,
    TestJobExecutionType int4,
    HistoryTestCase_Id int4,
    LastEditorId int4,
    Tester_Id int4,
    IrrelevantReason text,
    IrrelevantFlaggedBy int4,
    IrrelevantFlaggedAt timestamp,
    CustomFieldsJSON text,
    Version int4,
    Status int4,
    ExecutionDate timestamp,
    LastModified timestamp,
    TestCase_Id int4,
    TestScenario_Id int4,
    TestScenarioExecutionId int4,
    TestJobId int4,
    IsFinalized boolean,
    HasAttachment boolean,
    Irrelevant boolean,
    TestedVersion text,
    AttachedLabelsJSON text,
    IndexForRun int4,
    RunDependency text,
    HasDefect boolean,
    TestCaseName text,
    primary key (Id)
    );

create table AutomatedTestJobExecution (
    Id int4 not null,
    AgentToUse text,
    primary key (Id)
    );

create table ManualTestJobExecution (
    Id int4 not null,
    ExecutionDuration numeric,
    primary key (Id)
    );

create table TestJobExecutionTemplate (
    Id serial,
    Name text,
    ItemVersionFieldValueSet bytea,
    primary key (Id)
    );

create table TestScenarioExecution (
    Id serial,
    TestScenarioId int4,
    Guid uuid,
    ExecutionDate timestamp,
    LastModified timestamp,
    SequentialExecution boolean,
    ScheduleName text,
    TJECount int4,
    primary key (Id)
    );

create table TestScenarioSchedule (
    Id serial,
    StartTime timestamp,
    TestScenario_Id int4,
    Creator_Id int4,
    LastEditorId int4,
    DoNotExecuteIfInQueue boolean,
    SequentialExecution boolean,
    AgentName text,
    Name text,
    primary key (Id)
    );

create table TestStep (
    Id serial,
    StepType int4,
    Name text,
    Description text,
    DescriptionPlainText text,
    ExpectedResults text,
    ExpectedResultsPlainText text,
    ActualResultsTemplate text,
    ProcessBuildingBlock_Id int4,
    ScriptId int4,
    NestedTestCaseId int4,
    RequiredAgentsNestedTestCase text,
    ReqPlainTextMigr boolean,
    TestCase_Id int4,
    IndexInTestCase int4,
    primary key (Id)
    );

create table TestStepExecution (
    Id serial,
    TestJobExecution_Id int4,
    TestStep_Id int4,
    Name text,
    Description text,
    ExpectedResults text,
    ActualResults text,
    ActualResultsLastUpdatedBy_Id int4,
    Status int4,
    ReqRTFPictMigr boolean,
    primary key (Id)
    );

create table AutomatedTestStepExecution (
    Id int4 not null,
    ProcessBuildingBlock_Id int4,
    LazyExecution boolean,
    AgentsUsed text,
    primary key (Id)
    );

create table TrustedClientKey (
    Id serial,
    CustomerId int4,
    ClientKey text,
    primary key (Id)
    );

create table "User" (
    Id serial,
    UserName text,
    FirstName text,
    Surname text,
    Email text,
    Phone text,
    Position text,
    UserStatus int4,
    Deleted boolean,
    Picture_Id int4,
    LastLogin int8,
    PasswordContainer bytea,
    UserData text,
    UserDataWeb text,
    Password text,
    ClearTextPassword boolean,
    primary key (Id)
    );

create table UserAssignedProfile (
    Id serial,
    User_Id int4,
    Status int4,
    UseFloating boolean,
    Version int4,
    ProfileCode text,
    primary key (Id)
    );

create table UserItemBookmark (
    Id serial,
    UserId int4,
    ProjectId int4,
    ObjectId int4,
    primary key (Id)
    );

create table UserSession (
    Id serial,
    FirstTouch timestamp,
    LastTouch timestamp,
    State int4,
    CustomerId int4,
    UserId int4,
    LicenseInfo text,
    ClientId text,
    SessionKey text,
    primary key (Id)
    );

create table UserTask (
    Id serial,
    UserId int4,
    AssignedBy_Id int4,
    primary key (Id)
    );

create table UserView (
    Id serial,
    Name text,
    ProjectId int4,
    OwnerId int4,
    IsPublic boolean,
    IsTemporary boolean,
    UserViewType int4,
    ApplicableItemTypes int4,
    FilterXml text,
    primary key (Id)
    );

create table UserViewFavorite (
    Id serial,
    UserViewId int4,
    OwnerId int4,
    ProjectId int4,
    primary key (Id)
    );

create table WelcomePageConfig (
    Id serial,
    UserId int4,
    primary key (Id)
    );

create table WorkflowDefinition (
    Id serial,
    Version int4,
    ProjectTemplateId int4,
    ObjectTypeId int4,
    Name text,
    Active boolean,
    Definition text,
    primary key (Id)
    );

-- Tables that only the SQL in the code uses.

-- The database version, checked against the server version at start (ServerHealthChecker).
create table AquaVersion (
    ID serial,
    AquaVersion text not null,
    primary key (ID)
    );

create table LoadTestSample (
    ID serial,
    ProcessElementExecutionId int4,
    primary key (ID)
    );

-- Variable sets of test cases before the migration to test data (VariablesMigrator).
create table TestCaseVariableSet (
    TestCase_Id int4 not null,
    VariableSet_Id int4 not null
    );

create table FieldValueMapping (
    TargetProjectId int4,
    SourceFieldValueId int4,
    TargetFieldValueId int4
    );

-- Every folder with itself and each of its ancestors (ParentProjectFolderId 0 or null ends a chain).
create view FolderParentView as
    with recursive tree (FolderId, ParentFolderId) as (
        select Id, Id from ProjectFolder
        union all
        select tree.FolderId, folder.ParentProjectFolderId
        from tree join ProjectFolder folder on folder.Id = tree.ParentFolderId
        where folder.ParentProjectFolderId is not null and folder.ParentProjectFolderId <> 0)
    select FolderId, ParentFolderId from tree;

-- The SQL in the code writes 0/1 into boolean columns (e.g. "set Resolved=1"); PostgreSQL
-- takes that once the integer-to-boolean cast may be used in assignments (needs a superuser).
update pg_catalog.pg_cast set castcontext = 'a'
    where castsource = 'integer'::regtype and casttarget = 'boolean'::regtype;
