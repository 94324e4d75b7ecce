/*
 * Declares the attachment operations a data manager offers behind one contract: screenshots and
 * hosted files are uploaded, looked up and read back as bytes or URLs, and hosted files can be
 * copied or cleaned up. Document repository items are queried by customer and projects, item ids,
 * hosted file or project. The only state the signatures share is ids and checksums passed in by
 * the caller.
 */
using aqua.DataAccess.Attachments;
using aqua.DataAccess.Properties;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Interfaces;
using aqua.Exceptions;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace aqua.DataAccess
{
    /// <summary>
    /// Screenshots, hosted files and the document repository, implemented by AttachmentDataManager.
    /// </summary>
    public interface IAttachmentDataManager
    {
        /// <summary>
        /// Two capability flags that go with GetHostedFileDownloadUrl and GetHostedFileUploadInfo
        /// below.
        /// </summary>
        bool IsHostedFileDownloadUrlSupported { get; }
        bool IsHostedFileUploadUrlSupported { get; }
        IList<ScreenShotInfo> GetScreenShotInfosByBaseObjectIds(IList<int> baseObjectIds);
        ScreenShotInfo UploadScreenShot(ScreenShot screenShot);
        ScreenShotInfo GetUserDefaultScreenShotInfo();
        /// <summary>
        /// Takes both an id and a checksum string, while GetScreenShotInfoByCheckSum looks a
        /// screenshot up by the checksum alone.
        /// </summary>
        byte[] GetScreenShotImage(int id, string checksum);
        ScreenShotInfo GetScreenShotInfoByCheckSum(string checkSum);
        IList<HostedFileInfo> GetHostedFileInfoByBaseObjectId(int baseObjectId);
        void UploadHostedFile(HostedFile hostedFile);
        byte[] GetHostedFileData(int hostedFileId);
        string GetHostedFileDownloadUrl(int hostedFileId, string contentType, string contentDisposition, string cacheControl);
        HostedFileUploadUrlInfo GetHostedFileUploadInfo(string contentType, string contentDisposition);
        /// <summary>
        /// The constraint requires a reference type that is both IAttachable and IObjectWithId, so
        /// any such entity can be passed without a shared base class.
        /// </summary>
        void CleanupHostedFiles<TAttachable>(TAttachable attachable) where TAttachable : class, IAttachable, IObjectWithId;
        void CleanupTemporaryUpload(Guid guid);
        /// <summary>
        /// Takes the info of an existing hosted file and returns a HostedFile, unlike
        /// UploadHostedFile, which returns nothing.
        /// </summary>
        HostedFile CopyHostedFile(HostedFileInfo hostedFileInfo);
        IList<DocumentRepositoryItem> GetDocumentRepositoryItems(int _customerId, IList<int> _projectIds);
        /// <summary>
        /// These three spell DocumentRepositoryItem fully qualified; it is the same
        /// aqua.Dto.Attachments type the other query returns through the using above.
        /// </summary>
        IList<aqua.Dto.Attachments.DocumentRepositoryItem> GetDocumentRepositoryItemsByIds(IList<int> _itemIds);
        IList<aqua.Dto.Attachments.DocumentRepositoryItem> GetDocumentRepositoryItemsByHostedFileId(int _hostedfileId);
        IList<aqua.Dto.Attachments.DocumentRepositoryItem> GetDocumentRepositoryItemsForProject(int _projectId);
    }
}
