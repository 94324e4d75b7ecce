/*
 * Declares storage of temporary uploads keyed by Guid: save, delete, lookup by id or ids, and an
 * age-based lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.TemporaryUploads;

namespace aqua.DataAccess
{
    /// <summary>
    /// Temporary uploads, implemented by TemporaryUploadDataManager.
    /// </summary>
    public interface ITemporaryUploadDataManager
    {
        void DeleteTemporaryUpload(TemporaryUpload temporaryUpload);
        /// <summary>
        /// Takes a DateTime cut-off and returns one upload, not a list.
        /// </summary>
        TemporaryUpload GetOldestTemporaryUpload(DateTime cutOff);
        TemporaryUpload GetTemporaryUploadById(Guid id);
        /// <summary>
        /// Unlike GetTestCaseById's Guid counterpart above, this one also takes a user id beside
        /// the Guid list.
        /// </summary>
        IList<TemporaryUpload> GetTemporaryUploadsByIds(IList<Guid> ids, int userId);
        void SaveTemporaryUpload(TemporaryUpload temporaryUpload);
    }
}
