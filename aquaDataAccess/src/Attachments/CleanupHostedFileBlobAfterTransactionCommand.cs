/*
 * A transaction-end command that asks the current attachment storage to clean up one hosted-file
 * blob. It is registered after commit when a hosted file is deleted, and after rollback when a new
 * blob was written. The storage checks whether the blob is still referenced before deleting it.
 */
using System;
using log4net;

using Microsoft.Extensions.DependencyInjection;

using aqua.DI;
using aqua.DataAccess.NHibernateSupport.CommitCommands;

namespace aqua.DataAccess.Attachments
{
   internal class CleanupHostedFileBlobAfterTransactionCommand : IAfterCommitCommand, IAfterTransactionCommand, IAfterRollbackCommand
   {
      private const int _priority = 0;
      private static readonly ILog _log = LogManager.GetLogger(typeof(CleanupHostedFileBlobAfterTransactionCommand));

      private readonly Guid _blobId;

      public CleanupHostedFileBlobAfterTransactionCommand(Guid blobId)
      {
         _blobId = blobId;
      }

      public Guid BlobId => _blobId;

      #region IAfterTransactionCommand Members
      public int Priority => _priority;

      public string Dump()
      {
         return string.Format("{0} blob={1}", nameof(CleanupHostedFileBlobAfterTransactionCommand), _blobId);
      }

      public void Execute()
      {
         try
         {
            // The storage is resolved when the command runs, so under migration the customer
            // routing is decided at that point. Any failure, including the NotSupportedException
            // from database storage, is only logged.
            var attachmentStorage = ServiceLocator.ServiceProvider.GetRequiredService<IAttachmentStorage>();
            attachmentStorage.CleanupHostedFileBlob(_blobId);
         }
         catch (Exception ex)
         {
            _log.Error($"Cloud not cleanup the hosted file blob {_blobId}", ex);
         }
      }

      public bool Overrides(IAfterTransactionCommand other)
      {
         var otherCommand = other as CleanupHostedFileBlobAfterTransactionCommand;

         if (otherCommand == null)
            return false;

         // Two cleanup commands for the same blob id override each other.
         return _blobId == otherCommand._blobId;
      }
      #endregion
   }
}
