using System.Collections.Generic;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.Exceptions;

namespace aqua.DataAccess.Attachments
{
    /// <summary>
    /// Which customers have their attachments migrated to the external storage.
    /// </summary>
    public interface IMigrationAttachmentStorageHelper
    {
        ISet<int> MigratedCustomerIds { get; }
        bool IsCustomerMigrated();
    }
}
