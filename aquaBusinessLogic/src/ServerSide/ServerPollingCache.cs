/*
 * Keeps an in-memory cache of recently changed discussion posts, grouped by base object id and
 * then by post id, so that polling clients can read changes without a database query. A post
 * enters only after its NHibernate transaction completes successfully: AddUpdatedPostForBaseObject
 * registers a CacheSynchronizer, and its callback commits the post under the shared lock. When the
 * cache reaches its size limit, the oldest quarter is evicted and the coverage timestamp moves
 * forward. Readers who ask for changes older than that timestamp get false. Any exception while
 * committing empties the whole cache.
 */
using aqua.DataAccess;
using aqua.DataAccess.Util;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Discussions;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate.Action;
using NHibernate.Transaction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerPollingCache : IServerPollingCache
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerDiscussionManager));
        /// <summary>
        /// The private constructor means instances are created only through this
        /// DbSpecificSingleton.
        /// </summary>
        private static DbSpecificSingleton<ServerPollingCache> _DbSpecificSingleton = new DbSpecificSingleton<ServerPollingCache>(() => new ServerPollingCache());
        private IDictionary<int, IDictionary<int, Post>> _PostsDict;

        /// <summary>
        /// Lower bound of the time the cache can answer for. Requests for changes since an earlier
        /// time are refused, because posts from before it may have been evicted or were never
        /// cached.
        /// </summary>
        private DateTime _OldestTimeStampSeen = DateTime.Now;
        /// <summary>
        /// Number of distinct post ids across all base objects, kept in step with _PostsDict by
        /// CommitPostToCache and CleanupCache.
        /// </summary>
        private int _PostsInCache = 0;
        private object _Lock = new object();
        private float _CleanupPercentage = 0.25f;
        private int _MaxCacheSize = 1000;

        private ServerPollingCache() { ResetCache(); }

        public static ServerPollingCache Instance { get { return _DbSpecificSingleton.Instance; } }

        public void AddUpdatedPostForBaseObject(int _baseObjectId, Post _post)
        {
            // Nothing is cached yet. The post is added only if the transaction completes
            // successfully, so rolled-back changes never reach polling clients.
            ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>().RegisterSynchronization(new CacheSynchronizer(_baseObjectId, _post));
        }

        private void CommitPostToCache(int _baseObjectId, Post _post)
        {
            lock (_Lock)
            {
                // Eviction runs before the insert, so with the limit of 1000 the cache never holds
                // more than 1000 posts after an insert.
                if (_PostsInCache >= _MaxCacheSize)
                {
                    CleanupCache();
                }

                if (!_PostsDict.ContainsKey(_baseObjectId))
                {
                    _PostsDict[_baseObjectId] = new Dictionary<int, Post>();
                }

                // Replacing a post that has the same id leaves the count unchanged.
                if (!_PostsDict[_baseObjectId].ContainsKey(_post.Id))
                {
                    _PostsInCache++;
                }
                _PostsDict[_baseObjectId][_post.Id] = _post;
            }
        }

        public bool GetRecentPostsForBaseObject(int _baseObjectId, DateTime _modifiedAfter, out List<Post> _posts)
        {
            _posts = new List<Post>();
            lock (_Lock)
            {
                // A false result means the cache cannot answer for that period, and the out list
                // is left empty.
                if (_modifiedAfter < _OldestTimeStampSeen)
                {
                    return false;
                }

                if (_PostsDict.ContainsKey(_baseObjectId))
                {
                    // Only posts strictly newer than the given time are returned, so a post
                    // modified exactly at the client's last timestamp is not sent again.
                    _posts = _PostsDict[_baseObjectId].Values.Where(c => c.DateModified > _modifiedAfter).ToList();
                }
                return true;
            }
        }


        public DateTime? GetTimestampOfMostRecentPostForBaseObject(int _baseObjectId)
        {
            lock (_Lock)
            {
                if (_PostsDict.ContainsKey(_baseObjectId) && _PostsDict[_baseObjectId].Values.Count > 0)
                {
                    return _PostsDict[_baseObjectId].Values.Max(c => c.DateModified);
                }
                return null;
            }
        }

        /// <summary>
        /// Called with _Lock already held by CommitPostToCache. Example: 1000 cached posts give i =
        /// floor(1000 * 0.25) = 250, so the 250 oldest by DateModified are removed and empty
        /// per-object dictionaries are dropped. The count becomes 750, and coverage starts at the
        /// DateModified of the 251st oldest post.
        /// </summary>
        private void CleanupCache()
        {
            var allPostsByTimeModified = _PostsDict.SelectMany(kvp => kvp.Value.Values).OrderBy(c => c.DateModified).ToList();
            int i = (int)Math.Floor(allPostsByTimeModified.Count * _CleanupPercentage);
            for (int j = 0; j < i; j++)
            {
                var fd = allPostsByTimeModified[j];
                _PostsDict[fd.BaseObjectId].Remove(fd.Id);
                if (_PostsDict[fd.BaseObjectId].Count == 0)
                {
                    _PostsDict.Remove(fd.BaseObjectId);
                }
            }
            _PostsInCache -= i;
            _OldestTimeStampSeen = allPostsByTimeModified[i].DateModified;
        }

        private void ResetCache()
        {
            lock (_Lock)
            {
                _PostsDict = null;
                _PostsDict = new Dictionary<int, IDictionary<int, Post>>();
                _PostsInCache = 0;
                // Coverage starts at the current time, so every request for changes since an
                // earlier time is refused after a reset.
                _OldestTimeStampSeen = DateTime.Now;
            }
        }

        private class CacheSynchronizer : ITransactionCompletionSynchronization
        {
            private int _BaseObjectId;
            private Post _Post;

            public CacheSynchronizer(int _baseObjectId, Post _post)
            {
                _BaseObjectId = _baseObjectId;
                _Post = _post;
            }

            /// <summary>
            /// A failed transaction adds nothing. An exception while adding clears the whole cache
            /// rather than leaving it partly updated.
            /// </summary>
            public void ExecuteAfterTransactionCompletion(bool success)
            {
                try
                {
                    if (success)
                    {
                        DiscussionDataManager.FixTimeStampValues(_Post);
                        ServerPollingCache.Instance.CommitPostToCache(_BaseObjectId, _Post);
                    }
                }
                catch (Exception e)
                {
                    string msg = $"Could not add an updated post (id={_Post.Id}, base object id={_BaseObjectId}) to the polling cache. An exception occured. Going to empty the cache.";
                    _Log.Error(msg, e);
                    Instance.ResetCache();
                }
            }

            public Task ExecuteAfterTransactionCompletionAsync(bool success, CancellationToken cancellationToken)
            {
                return null;
            }

            public void ExecuteBeforeTransactionCompletion() { }

            public Task ExecuteBeforeTransactionCompletionAsync(CancellationToken cancellationToken)
            {
                return null;
            }
        }
    }
}
