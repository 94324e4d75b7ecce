namespace aqua.DataAccess.Attachments
{
    /// <summary>
    /// Where attachments are stored, from the app setting "AttachmentStorageType". The migration
    /// variants use the external storage for the customers already migrated and the database
    /// for the others.
    /// </summary>
    public enum AttachmentStorageType
    {
        Database,
        Azure,
        S3,
        AzureMigration,
        S3Migration
    }
}
