-- Rows the server start needs, applied after schema-postgres.sql.

-- ServerHealthChecker compares the newest row with the version of aquaBusinessLogic.dll
-- (Assembly.GetExecutingAssembly().GetName().Version). The assemblies carry no version
-- attribute, so that version is 0.0.0.0; change this row with the assembly version.
insert into AquaVersion (AquaVersion) values ('0.0.0.0');

-- Single-tenant mode (SeparateCustomerDatabases not set) needs exactly one customer in a loaded
-- status (CustomerStatus.Active = 0).
insert into Customer (Name, Account, DatabaseSuffix, UseExternalAttachmentStorage, CustomerStatus, IsTemporarilyDisabled)
    values ('Default', 'default', null, false, 0, false);

-- The roles the code names by id: 1 the customer administrator (CustomerRoleId.Administrator),
-- 2 the role new customer users get (GetDefaultCustomerUserRole), 3 the role the creator of a
-- project gets in it (GetDefaultProjectAdministratorRole, unless DefaultProjectAdministratorRoleId
-- names another). Permissions as Permissions.ToString writes them: the numbers of the Permission
-- enum. The administrators hold every permission (a check also needs the licence profile to cover
-- it); the customer user holds none at customer level.
insert into Role (Id, Name, CustomerId, IsDefault, AvailableInProject, AvailableInCustomer, Permissions, PermVersion) values
    (1, 'Administrator', null, true, false, true, '1,2,3,4,10,11,12,13,14,15,16,17,30,31,32,33,34,35,36,37,38,39,40,41,42,43,44,45,46,47,48,49,50,51,52,53,60,61,62,63,64,65,100,101,102,103,104,105,106,107,108,109,110,120,121,122,123,124,125,126,127,128,129,130,131,140,141,142,143,144,145,146,147,148,149,150,160,161,162,163,164,165,166,167,168,169,170,171,180,181,182,183,184,185,186,187,188,189,200', '1.0'),
    (2, 'User', null, true, false, true, '', '1.0'),
    (3, 'Project Administrator', null, true, true, false, '1,2,3,4,10,11,12,13,14,15,16,17,30,31,32,33,34,35,36,37,38,39,40,41,42,43,44,45,46,47,48,49,50,51,52,53,60,61,62,63,64,65,100,101,102,103,104,105,106,107,108,109,110,120,121,122,123,124,125,126,127,128,129,130,131,140,141,142,143,144,145,146,147,148,149,150,160,161,162,163,164,165,166,167,168,169,170,171,180,181,182,183,184,185,186,187,188,189,200', '1.0');
select setval(pg_get_serial_sequence('role', 'id'), 3);

-- The default project template (IsDefault), which a new project gets a copy of: one item type
-- template each for requirements, test cases, test scenarios, defects and scripts (ObjectTypeId
-- as in ObjectType), with an empty status value set (read by the status-filtered item lists), no
-- other value sets or custom fields and an empty web layout, and the test job execution template
-- (as TestJobExecutionTemplateMigrator names the one it adds). The status set is a new
-- FieldValueSet as the mapping's Serializable type stores it (BinaryFormatter).
insert into BaseObjectTemplate (Id, ObjectTypeId, LayoutWebJSON) values
    (1, 3, '[]'), (2, 1, '[]'), (3, 4, '[]'), (4, 2, '[]'), (5, 5, '[]');
update BaseObjectTemplate set StatusFieldValueSet = decode('0001000000ffffffff01000000000000000c020000003b617175612c2056657273696f6e3d302e302e302e302c2043756c747572653d6e65757472616c2c205075626c69634b6579546f6b656e3d6e756c6c050100000024617175612e44746f2e437573746f6d697a6174696f6e2e4669656c6456616c756553657405000000133c49643e6b5f5f4261636b696e674669656c64193c556e6971756549643e6b5f5f4261636b696e674669656c64153c4e616d653e6b5f5f4261636b696e674669656c641d3c50726f70657274794e616d653e6b5f5f4261636b696e674669656c641c3c4669656c6456616c7565733e6b5f5f4261636b696e674669656c64000101010308830153797374656d2e436f6c6c656374696f6e732e47656e657269632e4c69737460315b5b617175612e44746f2e437573746f6d697a6174696f6e2e4669656c6456616c75652c20617175612c2056657273696f6e3d302e302e302e302c2043756c747572653d6e65757472616c2c205075626c69634b6579546f6b656e3d6e756c6c5d5d02000000000000000a0a0a09030000000403000000830153797374656d2e436f6c6c656374696f6e732e47656e657269632e4c69737460315b5b617175612e44746f2e437573746f6d697a6174696f6e2e4669656c6456616c75652c20617175612c2056657273696f6e3d302e302e302e302c2043756c747572653d6e65757472616c2c205075626c69634b6579546f6b656e3d6e756c6c5d5d03000000065f6974656d73055f73697a65085f76657273696f6e04000023617175612e44746f2e437573746f6d697a6174696f6e2e4669656c6456616c75655b5d0200000008080904000000000000000000000007040000000001000000000000000421617175612e44746f2e437573746f6d697a6174696f6e2e4669656c6456616c7565020000000b', 'hex');
select setval(pg_get_serial_sequence('baseobjecttemplate', 'id'), 5);
insert into TestJobExecutionTemplate (Id, Name) values (1, 'TestJobExecution');
select setval(pg_get_serial_sequence('testjobexecutiontemplate', 'id'), 1);
insert into ProjectTemplate (Id, Version, OwnerProjectId, IsDefault, RequirementTemplate_Id, TestCaseTemplate_Id, TestScenarioTemplate_Id, DefectTemplate_Id, ScriptTemplate_Id, TestJobExecutionTemplate_Id)
    values (1, 1, 0, true, 1, 2, 3, 4, 5, 1);
select setval(pg_get_serial_sequence('projecttemplate', 'id'), 1);

-- The notification templates of the default project template, one per event type that a change
-- notifies (NotificationEventTypes: 1, 2, 4, 8, 16 items; 256 ... 8192 project plans). Subject
-- tags are written <tag>, body tags &lt;tag&gt; (the body is HTML); CultureName formats times.
insert into NotificationTemplate (EventType, CultureName, Subject, Body, MaxNameLength, ProjectTemplate_Id) values
    (1, 'en-GB', '<item_type> <item_id> created: <item_name>', '<p>&lt;item_editor&gt; created &lt;link&gt; in &lt;path&gt;.</p>&lt;description&gt;', 0, 1),
    (2, 'en-GB', '<item_type> <item_id> deleted: <item_name>', '<p>&lt;item_editor&gt; deleted &lt;item_type&gt; &lt;item_id&gt; &lt;item_name&gt; in &lt;path&gt;.</p>', 0, 1),
    (4, 'en-GB', '<item_type> <item_id> moved: <item_name>', '<p>&lt;item_editor&gt; moved &lt;link&gt; from &lt;path_before&gt; to &lt;path_after&gt;.</p>', 0, 1),
    (8, 'en-GB', '<item_type> <item_id> changed: <item_name>', '<p>&lt;item_editor&gt; changed &lt;link&gt; in &lt;path&gt;.</p>&lt;details&gt;', 0, 1),
    (16, 'en-GB', '<item_type> <item_id> is <status_after>: <item_name>', '<p>&lt;item_editor&gt; changed the status of &lt;link&gt; from &lt;status_before&gt; to &lt;status_after&gt;.</p>', 0, 1),
    (256, 'en-GB', '<item_type> <item_id> created: <item_name>', '<p>&lt;item_editor&gt; created &lt;link&gt; in &lt;path&gt;.</p>&lt;description&gt;', 0, 1),
    (512, 'en-GB', '<item_type> <item_id> deleted: <item_name>', '<p>&lt;item_editor&gt; deleted &lt;item_type&gt; &lt;item_id&gt; &lt;item_name&gt; in &lt;path&gt;.</p>', 0, 1),
    (1024, 'en-GB', '<item_type> <item_id> moved: <item_name>', '<p>&lt;item_editor&gt; moved &lt;link&gt; from &lt;path_before&gt; to &lt;path_after&gt;.</p>', 0, 1),
    (2048, 'en-GB', '<item_type> <item_id> changed: <item_name>', '<p>&lt;item_editor&gt; changed &lt;link&gt; in &lt;path&gt;.</p>&lt;details&gt;', 0, 1),
    (4096, 'en-GB', '<item_type> <item_id> is <status_after>: <item_name>', '<p>&lt;item_editor&gt; changed the status of &lt;link&gt; from &lt;status_before&gt; to &lt;status_after&gt;.</p>', 0, 1),
    (8192, 'en-GB', '<item_type> <item_id> task <task_name> is <status_after>', '<p>&lt;item_editor&gt; changed the status of task &lt;task_name&gt; (&lt;task_role&gt;) of &lt;link&gt; from &lt;status_before&gt; to &lt;status_after&gt;.</p>', 0, 1);

-- The Jira synchronization module the server loads (SyncWorker: Type.GetType(TypeDescriptor)); the
-- client offers its wizard for the name "Jira Rest".
insert into SyncModuleType (Name, TypeDescriptor, LegacyMode)
    values ('Jira Rest', 'aqua.SyncJira.SyncJira, aquaSyncJira', false);
