-- Rows the server start needs, applied after schema-postgres.sql.

-- ServerHealthChecker compares the newest row with the version of aquaBusinessLogic.dll
-- (Assembly.GetExecutingAssembly().GetName().Version). The assemblies carry no version
-- attribute, so that version is 0.0.0.0; change this row with the assembly version.
insert into AquaVersion (AquaVersion) values ('0.0.0.0');

-- Single-tenant mode (SeparateCustomerDatabases not set) needs exactly one customer in a loaded
-- status (CustomerStatus.Active = 0).
insert into Customer (Name, Account, DatabaseSuffix, UseExternalAttachmentStorage, CustomerStatus, IsTemporarilyDisabled)
    values ('Default', 'default', null, false, 0, false);
