/*
 * Removes temporary uploads older than twelve hours, one per run. It looks up the oldest upload
 * created before the cutoff, passes locally stored ones to the attachment data manager for
 * cleanup, and deletes the record, all within one read-write scope. Returning false after each
 * removal asks for another run; true is returned once no expired upload remains.
 */
using System;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto.TemporaryUploads;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class TemporaryUploadCleanupJob : CustomerJobBase
    {
        /// <summary>
        /// Age limit used for the cutoff: when UTC now is 20:00, uploads from before 08:00 the same
        /// day qualify.
        /// </summary>
        private static readonly TimeSpan _lifeTime = TimeSpan.FromHours(12);

        private readonly IAttachmentDataManager _attachmentDataManager;
        private readonly ITemporaryUploadDataManager _temporaryUploadDataManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly ILogger<TemporaryUploadCleanupJob> _logger;

        public TemporaryUploadCleanupJob(
            IAttachmentDataManager attachmentDataManager,
            ITemporaryUploadDataManager temporaryUploadDataManager,
            ISessionScopeProvider sessionScopeProvider,
            IMultiCustomerDatabaseIterator databaseIterator,
            ILogger<TemporaryUploadCleanupJob> logger) : base(databaseIterator, logger)
        {
            _attachmentDataManager = attachmentDataManager;
            _logger = logger;
            _temporaryUploadDataManager = temporaryUploadDataManager;
            _sessionScopeProvider = sessionScopeProvider;
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            using var scope = _sessionScopeProvider.CreateReadWriteSessionScope();
            
            TemporaryUpload tempUpload = _temporaryUploadDataManager.GetOldestTemporaryUpload(DateTime.UtcNow.Subtract(_lifeTime));
            if (tempUpload == null)
            {
                return true; // done
            }

            _logger.LogDebug("Cleaning up temporary upload {ID} with storage {StorageType}", tempUpload.Id,
                tempUpload.StorageType);
            // Only uploads stored locally go to CleanupTemporaryUpload; the record itself is
            // deleted for every storage type.
            if (tempUpload.StorageType == TemporaryUploadStorageType.Local)
            {
                _attachmentDataManager.CleanupTemporaryUpload(tempUpload.Id);
            }
            _temporaryUploadDataManager.DeleteTemporaryUpload(tempUpload);
            scope.Commit();

            return false; // only done one, run again
        }
    }
}
