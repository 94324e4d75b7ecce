/*
 * A transaction-end command that deletes one blob from a given container without checking whether
 * any row still references it. ExternalAttachmentStorage registers it after rollback for a newly
 * saved screenshot blob, so a failed transaction does not leave that blob behind.
 */
using System;
using log4net;

using aqua.DataAccess.BlobStorage;
using aqua.DataAccess.NHibernateSupport.CommitCommands;

namespace aqua.DataAccess.Attachments
{
   internal class RemoveBlobAfterTransactionCommand:IAfterCommitCommand, IAfterTransactionCommand, IAfterRollbackCommand
   {
      private const int _priority = 0;
      private static readonly ILog _log = LogManager.GetLogger(typeof(RemoveBlobAfterTransactionCommand));

      private readonly IBlobStorage _blobStorage;
      private readonly string _containerName;
      private readonly Guid _blobId;

      public RemoveBlobAfterTransactionCommand(IBlobStorage blobStorage, string containerName, Guid blobId)
      {
         _blobStorage = blobStorage;
         _containerName = containerName;
         _blobId = blobId;
      }

      public string ContainerName => _containerName;
      public Guid BlobId => _blobId;

      #region IAfterTransactionCommand Members
      public int Priority => _priority;

      public string Dump()
      {
         return string.Format("{0} container={1};blob={2}", nameof(RemoveBlobAfterTransactionCommand), _containerName, _blobId);
      }

      public void Execute()
      {
         try
         {
            // Uses the blob store captured at construction rather than a fresh service lookup.
            // Errors are logged and not rethrown.
            _blobStorage.DeleteBlob(_containerName, _blobId);
         }
         catch (Exception ex)
         {
            _log.Error($"Cloud not delete the blob {_blobId} in the container {_containerName}", ex);
         }
      }

      public bool Overrides(IAfterTransactionCommand other)
      {
         var otherCommand = other as RemoveBlobAfterTransactionCommand;

         if (otherCommand == null)
            return false;

         // Commands for the same container and blob id override each other; the same id in a
         // different container does not.
         return _containerName == otherCommand._containerName && _blobId == otherCommand._blobId;
      }
      #endregion
   }
}
