/*
 * Saves discussion posts attached to base objects in the current NHibernate session. The id-based
 * entry points look up a trimmed base object with GetBaseObjectWithOnlyRequiredFields and throw
 * ArgumentException if it is missing. Each then goes through the core SavePostBaseObject, which
 * stores screenshot attachments, writes a history entry, sends notifications, bumps the base
 * object's modification data, merges the post and updates the polling cache. Deleting is the same
 * save path with the Deleted flag set, which also clears the post's content.
 */
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Discussions;
using aqua.Dto.History;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerDiscussionManager : IServerDiscussionManager
    {
        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ServerDiscussionManager));
        private readonly IServerAttachmentManager _serverAttachmentManager;
        private readonly IServerRtfScreenShotHelper _serverRtfScreenShotHelper;

        public ServerDiscussionManager(IServerAttachmentManager serverAttachmentManager, IServerRtfScreenShotHelper serverRtfScreenShotHelper)
        {
            _serverAttachmentManager = serverAttachmentManager;
            _serverRtfScreenShotHelper = serverRtfScreenShotHelper;
        }

        /// <summary>
        /// Chooses the history entry by state: an Id of 0 means a new post, which gets the next
        /// post number for the base object; otherwise Deleted decides between a delete and a modify
        /// entry. Callers must use the returned post, as it is the session's merged instance rather
        /// than the argument.
        /// </summary>
        public Post SavePostBaseObject(aquaBaseObject _baseObject, Post _post, User _editor)
        {
            var session = NHibernateHelper.GetCurrentSession();

            // Collected before the content is rewritten; a post without a Mentions list yields an
            // empty list for the notification.
            var mentionUserIds = _post.Mentions != null ? _post.Mentions.Select(m => m.User.Id).ToList() : new List<int>();

            _post.BaseObjectId = _baseObject.Id;
            _serverAttachmentManager.SaveScreenShotAttachments(_post.ScreenShots);
            // Placed after SaveScreenShotAttachments, so the content rewrite receives the
            // screenshot list as that call left it.
            _post.Content = _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(_post.Content, _post.ScreenShots);

            HistoryEntry historyEntry;
            if (_post.Id == 0)
            {

                _post.PostNumber = DataAccess.DiscussionDataManager.GetNextPostNumberForBaseObject(_baseObject.Id);

                historyEntry = ServerHistoryManager.CreateHistoryEntryForAddedPost(_post.Creator.Id, _baseObject, _post);
            }
            else if (_post.Deleted)
            {
                // A deleted post keeps its row and number but has no content left.
                _post.Content = null;
                _post.ContentPlainText = null;
                historyEntry = ServerHistoryManager.CreateHistoryEntryForDeletedPost(_editor.Id, _baseObject, _post);
            }
            else
            {
                historyEntry = ServerHistoryManager.CreateHistoryEntryForModifiedPost(_editor.Id, _baseObject, _post);
            }
            // The creator's id, not the editor's, goes to the notification, and the base object is
            // passed as both the old and the new state.
            ServerNotificationManager.NotifyBaseObjectChangedProperties(_baseObject, _baseObject, historyEntry, _post.Creator.Id, mentionUserIds);

            var dateModified = System.DateTime.Now;
            // Keeps a creation date sent by the client; only a default DateTime is replaced with
            // the server's current time, the same value used for the modification date.
            _post.DateCreated = _post.DateCreated != default(System.DateTime) ? _post.DateCreated : dateModified; // Necessary if client has sent a post with creation date. If client post is null then create new post with local time
            _post.DateModified = dateModified;
            _post.LastEditor = _editor;

            DataAccess.BaseObjectDataManager.SetLastModifiedAndIncreaseBaseObjectOperationNumber(_baseObject.Id, dateModified);

            // Merge returns the persistent instance, so the cache and the caller get that object,
            // not the detached one passed in.
            _post = session.Merge(_post);

            ServerPollingCache.Instance.AddUpdatedPostForBaseObject(_baseObject.Id, _post);
            return _post;
        }

        public Post SavePostBaseObject(int _baseObjectId, int _projectId, ObjectType _objectType, Post _post, User _editor)
        {
            var baseObject = GetBaseObjectWithOnlyRequiredFields(_baseObjectId, _projectId, _objectType);
            if (baseObject == null)
            {
                throw new System.ArgumentException(string.Format("Base object with id {0} does not exist", _baseObjectId));
            }

            _post = SavePostBaseObject(baseObject, _post, _editor);
            return _post;
        }

        /// <summary>
        /// Looks the base object up once and saves the posts one by one in list order; the merged
        /// posts are not returned, and an empty list does nothing beyond the lookup and its
        /// existence check.
        /// </summary>
        public void SaveNewPostsBaseObject(int _baseObjectId, int _projectId, ObjectType _objectType, IList<Post> _posts, User _editor)
        {
            var baseObject = GetBaseObjectWithOnlyRequiredFields(_baseObjectId, _projectId, _objectType);
            if (baseObject == null)
            {
                throw new System.ArgumentException(string.Format("Base object with id {0} does not exist", _baseObjectId));
            }

            foreach (var post in _posts)
            {
                SavePostBaseObject(baseObject, post, _editor);
            }
        }

        public Post DeletePost(int _baseObjectId, int _projectId, ObjectType _objectType, int _postId, User _editor)
        {
            var post = NHibernateHelper.GetCurrentSession().Get<Post>(_postId);
            if (post == null)
            {
                throw new System.ArgumentException(string.Format("The post with the id {0} of the base object {1} does not exist. Cannot delete it.", _postId, _baseObjectId));
            }

            // Stops deletion through a mismatched base object id before any history or
            // notification is written.
            if (post.BaseObjectId != _baseObjectId)
            {
                throw new System.ArgumentException("The found post does not belong to the base object with the given id. Are the ids consistent?");
            }

            post.Deleted = true;
            // Goes through the id-based overload, so the base object is loaded again and the
            // delete branch of the core save clears the content.
            post = SavePostBaseObject(_baseObjectId, _projectId, _objectType, post, _editor);

            return post;
        }

        private aquaBaseObject GetBaseObjectWithOnlyRequiredFields(int _baseObjectId, int _projectId, ObjectType _objectType)
        {
            // Only custom fields of the two user-list types are requested, which limits the loaded
            // base object to the fields this manager needs, such as for notifications.
            var customFields = DataAccess.Caching.ProjectCache.Instance.GetCompleteProjectTemplateByProject(_projectId).GetBaseObjectTemplateByType(_objectType).CustomFields
                .Where(cf => cf.CustomFieldType == CustomFieldType.UserList || cf.CustomFieldType == CustomFieldType.UserListMultiSelect).ToList();

            const bool deep = true;
            const bool checkObsoleteCallChain = true;

            var list = DataAccess.ProjectBaseObjectsDataManager.GetProjectFolderContentBaseDataByIdsLoopingNoConsistencyCheck(_objectType, new List<int> { _baseObjectId }, customFields, _projectId, 0,
                deep, checkObsoleteCallChain);

            if (list.Count > 0)
            {
                return list[0];
            }

            return null;
        }
    }
}
