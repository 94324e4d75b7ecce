/*
 * Keeps attachment metadata in the NHibernate session and the binary content in an injected
 * IAttachmentStorage, keyed by the entity id. Uploads and copies call SaveOrUpdate first so the
 * entity carries its Id, then write or copy the bytes in storage under that Id. Reads load and
 * check the metadata and then fetch the bytes by id. Screenshots are deduplicated by checksum, and
 * the default user picture is served from resources. Document repository items are read from the
 * session only.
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
    class AttachmentDataManager : IAttachmentDataManager
    {
        /// <summary>
        /// This is the well known checksum of the aquagilis default user picture. It's used to initialize the attachment_info and database so that this
        /// default picture is based on row data.
        /// </summary>
        private const string _defaultUserPictureChecksum = "07017747fa81bad088c0bcf7a6e4769e";

        /// <summary>
        /// Holds screenshot and hosted file bytes, and supplies the download and upload URLs.
        /// </summary>
        readonly IAttachmentStorage _attachmentStorage;
        readonly INHibernateHelper _nHibernateHelper;

        /// <summary>
        /// Both dependencies are stored as given and used by every call that touches the session or
        /// stored data.
        /// </summary>
        public AttachmentDataManager(IAttachmentStorage attachmentBlobStorage, INHibernateHelper nHibernateHelper)
        {
            _attachmentStorage = attachmentBlobStorage;
            _nHibernateHelper = nHibernateHelper;
        }

        /// <summary>
        /// Both flags pass through the capability of the storage backend.
        /// </summary>
        public bool IsHostedFileDownloadUrlSupported => _attachmentStorage.IsHostedFileDownloadUrlSupported;

        public bool IsHostedFileUploadUrlSupported => _attachmentStorage.IsHostedFileUploadUrlSupported;

        public IList<ScreenShotInfo> GetScreenShotInfosByBaseObjectIds(IList<int> baseObjectIds)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();
            // The lambda runs once per partial list of ids and returns the screenshots linked to
            // any base object in that list.
            return InClauseHelper.RetrieveWithInClause<int, ScreenShotInfo>(baseObjectIds, partialIds =>
            {
                return session.Query<ScreenShotInfo>()
                              .Where(ssi => ssi.BaseObjects.Any(boId => partialIds.Contains(boId)))
                              .ToList();
            });
        }

        public ScreenShotInfo UploadScreenShot(ScreenShot screenShot)
        {
            // if there is a same screenshot uploaded before, then just return it
            ScreenShotInfo screenShotInfo = GetScreenShotInfoByCheckSum(screenShot.CheckSum);
            if (screenShotInfo != null)
                return screenShotInfo;

            var session = _nHibernateHelper.GetCurrentSession();

            // Saving first gives screenShot its Id, which then keys the image data in storage.
            session.SaveOrUpdate(screenShot);
            _attachmentStorage.SaveScreenShotData(screenShot.Id, screenShot.Image);
                    
            return screenShot;
        }

        public ScreenShotInfo GetUserDefaultScreenShotInfo()
        {
            // Returns null when no row carries the default picture's checksum.
            return GetScreenShotInfoByCheckSum(_defaultUserPictureChecksum);
        }

        public byte[] GetScreenShotImage(int id, string checksum)
        {
            // The default picture comes from DataAccessResources without a database or storage
            // access.
            if (checksum == _defaultUserPictureChecksum)
                return DataAccessResources.Nobody;

            ISession session = _nHibernateHelper.GetCurrentSession();
            ScreenShotInfo screenShotInfo = session.Get<ScreenShotInfo>(id);
            // The checksum comparison ignores case, so "ABC" matches a stored "abc". A missing row
            // and a mismatching checksum both end in ObjectNotFoundException.
            if ((screenShotInfo == null) || (!string.Equals(screenShotInfo.CheckSum, checksum, StringComparison.OrdinalIgnoreCase)))
                throw new aqua.Exceptions.ObjectNotFoundException(String.Format("Could not find screenshot {0} with checksum {1}.", id, checksum));
            return _attachmentStorage.GetScreenShotData(screenShotInfo.Id);
        }

        public ScreenShotInfo GetScreenShotInfoByCheckSum(string checkSum)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();
            // SingleOrDefault gives null for no match and throws when more than one row has this
            // checksum.
            return session.Query<ScreenShotInfo>().Where(ssi => ssi.CheckSum == checkSum)
                          .SingleOrDefault();
        }

        public IList<HostedFileInfo> GetHostedFileInfoByBaseObjectId(int baseObjectId)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();

            // read HostedFiles by id
            return session.Query<aquaBaseObject>().Where(bo => bo.Id == baseObjectId).SelectMany(bo => bo.AttachedFiles).ToList();
        }

        public void UploadHostedFile(HostedFile hostedFile)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();
            // The save comes before the data write, as in UploadScreenShot.
            session.SaveOrUpdate(hostedFile);
            _attachmentStorage.SaveHostedFileData(hostedFile);
        }

        public byte[] GetHostedFileData(int hostedFileId)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();
            HostedFileInfo hostedFile = session.Get<HostedFileInfo>(hostedFileId);
            // A missing row throws before storage is asked for the data.
            if (hostedFile == null)
                throw new aqua.Exceptions.ObjectNotFoundException(String.Format("The HostedFile with ID {0} does not exist", hostedFileId));
            return _attachmentStorage.GetHostedFileData(hostedFile.Id);
        }

        /// <summary>
        /// The storage builds the URL from the id and headers alone, with no database check here.
        /// </summary>
        public string GetHostedFileDownloadUrl(int hostedFileId, string contentType, string contentDisposition, string cacheControl)
        {
            return _attachmentStorage.GetHostedFileDownloadUrl(hostedFileId, contentType, contentDisposition, cacheControl);
        }

        public HostedFileUploadUrlInfo GetHostedFileUploadInfo(string contentType, string contentDisposition)
        {
            return _attachmentStorage.GetHostedFileUploadUrl(contentType, contentDisposition);
        }

        /// <summary>
        /// Deletes the stored data of files that the database still lists for this attachable but
        /// its in-memory AttachedFiles no longer holds. For example, database ids 1, 2, 3 against
        /// memory 2, 3, 4 delete only the data of 1. File rows are not removed here.
        /// </summary>
        public void CleanupHostedFiles<TAttachable>(TAttachable attachable) where TAttachable : class, IAttachable, IObjectWithId
        {
            ISession session = _nHibernateHelper.GetCurrentSession();
            var queryOver = session.Query<TAttachable>().Where(a => a.Id == attachable.Id).SelectMany(a => a.AttachedFiles).Select(hfi => hfi.Id);
            foreach (int deletedHostedFileId in queryOver.ToList().Except(attachable.AttachedFiles.Select(hfi => hfi.Id).ToList()).ToList())
            {
                _attachmentStorage.DeleteHostedFileData(deletedHostedFileId);
            }
        }

        /// <summary>
        /// Removes a temporary upload blob identified by the guid.
        /// </summary>
        public void CleanupTemporaryUpload(Guid guid)
        {
            _attachmentStorage.CleanupHostedFileBlob(guid);
        }

        public HostedFile CopyHostedFile(HostedFileInfo hostedFileInfo)
        {
            var session = _nHibernateHelper.GetCurrentSession();
            var copyFile = new HostedFile(hostedFileInfo);

            // Saving the copy assigns its new Id before storage duplicates the data from the
            // source id to it.
            session.SaveOrUpdate(copyFile);

            _attachmentStorage.CopyHostedFileData(hostedFileInfo.Id, copyFile.Id);

            return copyFile;
        }

        public IList<DocumentRepositoryItem> GetDocumentRepositoryItems(int _customerId, IList<int> _projectIds)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();
            // Collects the customer's items in the given projects, one partial list of ids at a
            // time.
            IList<DocumentRepositoryItem> items = InClauseHelper.RetrieveWithInClause<int, DocumentRepositoryItem>(_projectIds, (IList<int> partialIds) =>
            {
                return session.CreateCriteria(typeof(DocumentRepositoryItem)).Add(Restrictions.Eq("CustomerId", _customerId)).Add(Restrictions.In("ProjectId", new List<int>(partialIds).ToArray<int>())).List<DocumentRepositoryItem>();
            });

            // Items of the customer with no ProjectId are appended. Projects [4, 9] thus return
            // items of 4 and 9 plus all project-less items of that customer.
            session.CreateCriteria(typeof(DocumentRepositoryItem)).Add(Restrictions.Eq("CustomerId", _customerId)).Add(Restrictions.IsNull("ProjectId")).List<DocumentRepositoryItem>().ToList().ForEach(item => items.Add(item));
            return items;
        }

        public IList<aqua.Dto.Attachments.DocumentRepositoryItem> GetDocumentRepositoryItemsByIds(IList<int> _itemIds)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();
            // SafeInClauseWrapper builds the Id restriction from the whole list.
            ICriteria criteria = session.CreateCriteria(typeof(DocumentRepositoryItem)).Add(SafeInClauseWrapper.PrepareSafeInCluase("Id", _itemIds));
            return criteria.List<DocumentRepositoryItem>();
        }

        public IList<aqua.Dto.Attachments.DocumentRepositoryItem> GetDocumentRepositoryItemsByHostedFileId(int _hostedfileId)
        {
            // Matches items through their HostedFile association's Id.
            return _nHibernateHelper.GetCurrentSession().CreateCriteria(typeof(DocumentRepositoryItem)).CreateCriteria("HostedFile").Add(Restrictions.Eq("Id", _hostedfileId)).List<DocumentRepositoryItem>();
        }

        public IList<aqua.Dto.Attachments.DocumentRepositoryItem> GetDocumentRepositoryItemsForProject(int _projectId)
        {
            // Items with a null ProjectId are not returned.
            return _nHibernateHelper.GetCurrentSession().CreateCriteria(typeof(DocumentRepositoryItem)).Add(Restrictions.Eq("ProjectId", _projectId)).List<DocumentRepositoryItem>();
        }
    }
}
