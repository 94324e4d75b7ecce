/*
 * Exposes discussion posts on base objects to remote callers: saving one post, adding several at
 * once, deleting, reading posts, and reading a user's mentions. Each write first checks the
 * caller's rights for the base object and lets only a post's creator change or delete an existing
 * post. It then hands the work to the injected IServerDiscussionManager inside a read-write
 * session scope and registers a SignalR discussion-changed event as an after-commit command. Reads
 * mostly check view rights and query DiscussionDataManager inside a read-only session scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Exceptions;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto;
using aqua.Remoting;
using aqua.Dto.Discussions;
using aqua.Interfaces;
using aqua.BusinessLogic.ServerSide;
using aqua.Dto.RightsManagement;
using NHibernate;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.Detail;
using aqua.SignalR.BackEnd;
using aqua.Services.DistributedCache;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.BusinessLogic.ServerSide.Objects;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Published under the SOAP URL DiscussionManager.soap; deriving from MarshalByRefObject lets
    /// remote calls run on the server instance instead of a copy.
    /// </summary>
    [ExposeRemoting(SoapUrl = "DiscussionManager.soap")]
    public class DiscussionManager : MarshalByRefObject, IDiscussionManager
    {
        /// <summary>
        /// Does the actual post persistence; the methods here wrap it with rights checks, creator
        /// checks and event publishing.
        /// </summary>
        readonly IServerDiscussionManager _serverDiscussionManager;

        public DiscussionManager(IServerDiscussionManager serverDiscussionManager)
        {
            _serverDiscussionManager = serverDiscussionManager;
        }

        /// <summary>
        /// Resolves the server manager from the global ServiceLocator; GetRequiredService throws if
        /// it is not registered.
        /// </summary>
        public DiscussionManager()
            : this(ServiceLocator.ServiceProvider.GetRequiredService<IServerDiscussionManager>())
        {
        }

        #region IDiscussionManager members

        public PostHeader SavePostBaseObject(int _baseObjectId, Post _post)
        {
            // The rights are fetched once and reused for the check, the save (ProjectId,
            // ObjectType) and the event (CustomerId).
            var operationRights = ServerRightsManager.GetUserRightsForBaseObjectById(_baseObjectId);
            var permissionCheckResult = operationRights.AllowUseDiscussions();
            if (permissionCheckResult != PermissionCheckResult.Success) {
                throw new PermissionException(permissionCheckResult);
            }
            bool isNew;
            using (var scope = new ReadWriteSessionScope()) {
                // Load gives the current user by id; only its Id is compared below, and it is
                // passed on as creator.
                var user = scope.Session.Load<User>(ServerRightsManager.GetCurrentUserID());
                // isNew is taken before the save because saving gives a new post a non-zero id;
                // the after-commit event uses it to choose added or modified.
                isNew = _post.Id == 0;
                if (isNew) {
                    // Creator and creation date come from the server, not the client; the date is
                    // set to DateTime.MinValue before the save.
                    _post.Creator = user;
                    _post.DateCreated = DateTime.MinValue;
                } else {
                    var storedPost = scope.Session.Get<Post>(_post.Id);
                    // A missing post and another user's post are both rejected with
                    // PermissionException, so sending a foreign post id cannot edit it.
                    if (storedPost == null || storedPost.Creator.Id != user.Id) {
                        throw new PermissionException($"User is not allowed to modify the given post (id={_post.Id}). " +
                                                      "Only the creator can modify the post.");
                    }
                    // The loaded copy is evicted so the incoming detached _post with the same id
                    // can be saved in this session without NHibernate holding two instances of one
                    // row.
                    scope.Session.Evict(storedPost);
                }
                // _post now refers to the saved instance; the closure below captures the variable,
                // so the event reads the saved post's id.
                _post = _serverDiscussionManager.SavePostBaseObject(_baseObjectId, operationRights.ProjectId, operationRights.ObjectType,_post, user);
                // Publishing waits until after the commit, so clients are not notified of a post
                // whose commit failed.
                scope.RegisterAfterCommitCommand(new GenericAfterCommitCommand(() => ServiceLocator.ServiceProvider.GetRequiredService<ISignalRService>().PublishDiscussionChangedSignalREvent(
                    isNew ? DiscussionChangedSignalREvent.CreateForAddedPost(operationRights.CustomerId, _baseObjectId, _post.Id)
                        : DiscussionChangedSignalREvent.CreateForModifiedPost(operationRights.CustomerId, _baseObjectId, _post.Id))));
                scope.Commit();
            }
            return new PostHeader(_post);
        }

        public void SaveNewPostsBaseObject(int _baseObjectId, IList<Post> _posts)
        {
            var operationRights = ServerRightsManager.GetUserRightsForBaseObjectById(_baseObjectId);
            var permissionCheckResult = operationRights.AllowUseDiscussions();
            if (permissionCheckResult != PermissionCheckResult.Success) {
                throw new PermissionException(permissionCheckResult);
            }
            // The rights check runs before this, so even a null or empty list fails for a caller
            // without discussion rights; otherwise it returns without opening a session.
            if (_posts == null || _posts.Count == 0) {
                return;
            }
            using (var scope = new ReadWriteSessionScope()) {
                var user = scope.Session.Load<User>(ServerRightsManager.GetCurrentUserID());
                foreach (var post in _posts) {
                    // Posts with a non-zero id must exist and belong to the caller; one violation
                    // aborts the whole batch before anything is saved.
                    if (post.Id != 0) {
                        var storedPost = scope.Session.Get<Post>(post.Id);
                        if (storedPost == null || storedPost.Creator.Id != user.Id) {
                            throw new PermissionException($"User is not allowed to modify the given post (id={post.Id}). " +
                                                          "Only the creator can modify the post.");
                        }
                        scope.Session.Evict(storedPost);
                    }
                    // Every post in the list, existing ones included, gets the current user as
                    // creator and DateCreated reset to DateTime.MinValue.
                    post.DateCreated = DateTime.MinValue;
                    post.Creator = user;
                }
                _serverDiscussionManager.SaveNewPostsBaseObject(_baseObjectId, operationRights.ProjectId,operationRights.ObjectType,_posts, user);
                // The id list is built when the command runs after the commit, so it holds the ids
                // assigned during the save; one event covers the whole batch.
                scope.RegisterAfterCommitCommand(new GenericAfterCommitCommand(() => ServiceLocator.ServiceProvider.GetRequiredService<ISignalRService>().PublishDiscussionChangedSignalREvent(
                    DiscussionChangedSignalREvent.CreateForAddedPosts(operationRights.CustomerId, _baseObjectId, _posts.Select(p => p.Id).ToList()))));
                scope.Commit();
            }
        }

        public PostHeader DeletePost(int _baseObjectId, int _postId)
        {
            var operationRights = ServerRightsManager.GetUserRightsForBaseObjectById(_baseObjectId);
            // Deleting requires the edit-item right on the base object; the creator check follows
            // inside the session.
            var permissionCheckResult = operationRights.AllowEditItem();
            if (permissionCheckResult != PermissionCheckResult.Success) {
                throw new PermissionException(permissionCheckResult);
            }

            Post postToDelete;

            using (var scope = new ReadWriteSessionScope()) {
                postToDelete = scope.Session.Get<Post>(_postId);
                if (postToDelete == null) {
                    // An unknown post id gives ArgumentException, while another user's post gives
                    // PermissionException below.
                    throw new ArgumentException($"The post with the id {_postId} of the base object {_baseObjectId} does not exist. Cannot delete it.");
                }

                var user = scope.Session.Load<User>(ServerRightsManager.GetCurrentUserID());
                if (postToDelete.Creator.Id != user.Id) {
                    throw new PermissionException($"User is not allowed to delete the given post (id={_postId}). " +
                                                  "Only the creator can delete the post.");
                }

                // The server manager returns the deleted post, from which the returned header is
                // built; the event carries only its id.
                postToDelete = _serverDiscussionManager.DeletePost(_baseObjectId, operationRights.ProjectId, operationRights.ObjectType, _postId, user);
                scope.RegisterAfterCommitCommand(new GenericAfterCommitCommand(() => ServiceLocator.ServiceProvider
                    .GetRequiredService<ISignalRService>().PublishDiscussionChangedSignalREvent(DiscussionChangedSignalREvent.CreateForDeletedPost(operationRights.CustomerId, _baseObjectId, _postId))));
                scope.Commit();
            }
            return new PostHeader(postToDelete);
        }

        public IList<Post> GetPostsByBaseObjectId(int _baseObjectId)
        {
            var permissionCheckResult = ServerRightsManager.GetUserRightsForBaseObjectById(_baseObjectId).AllowViewContent();
            if (permissionCheckResult != PermissionCheckResult.Success) {
                throw new PermissionException(permissionCheckResult);
            }
            using (new ReadOnlySessionScope()) {
                return DiscussionDataManager.GetPostsByBaseObjectId(_baseObjectId, false);
            }
        }

        public DateTime? GetLastModifiedPostByBaseObjectId(int _baseObjectId)
        {
            // Answers from the in-memory ServerPollingCache without opening a session.
            return ServerPollingCache.Instance.GetTimestampOfMostRecentPostForBaseObject(_baseObjectId);
        }

        public PostPaginated GetPostsByBaseObjectIdWithPagination(int _baseObjectId, int _firstResult, int _maxResults, bool _ascending)
        {
            var permissionCheckResult = ServerRightsManager.GetUserRightsForBaseObjectById(_baseObjectId).AllowViewContent();
            if (permissionCheckResult != PermissionCheckResult.Success) {
                throw new PermissionException(permissionCheckResult);
            }
            using (new ReadOnlySessionScope()) {
                // PostsCount is queried separately and counts all posts of the base object, not
                // just this page; for example 45 posts with _maxResults 10 lets the caller show 5
                // pages.
                var result = new PostPaginated
                {
                    Posts = DiscussionDataManager.GetPostsByBaseObjectIdWithPagination(_baseObjectId, false, _firstResult, _maxResults, _ascending),
                    PostsCount = DiscussionDataManager.GetPostsCountForBaseObject(_baseObjectId)
                };
                return result;
            }

        }

        public IList<Post> GetRecentlyModifiedPostsByBaseObjectId(int _baseObjectId, DateTime _modifiedAfter)
        {
            var permissionCheckResult = ServerRightsManager.GetUserRightsForBaseObjectById(_baseObjectId).AllowViewContent();
            if (permissionCheckResult != PermissionCheckResult.Success) {
                throw new PermissionException(permissionCheckResult);
            }
            using (new ReadOnlySessionScope()) {
                return DiscussionDataManager.GetRecentlyModifiedPostsByBaseObjectId(_baseObjectId, _modifiedAfter, false);
            }
        }

        public IList<PostMention> GetPostMentionsForUser(int _userId, bool _onlyNew)
        {
            using (new ReadOnlySessionScope()) {
                // Callers may read only their own mentions; any other user id is rejected.
                if (_userId != ServerRightsManager.GetCurrentUserID()) {
                    throw new PermissionException($"User is not allowed to read the mentions of another user (id={_userId}).");
                }
                return DiscussionDataManager.GetPostMentionsForUser(_userId, _onlyNew);
            }
        }

        #endregion IDiscussionManager members
    }
}
