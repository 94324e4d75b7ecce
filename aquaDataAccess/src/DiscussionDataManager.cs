using aqua.Dto;
using aqua.Dto.Discussions;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.DataAccess
{
    /// <summary>
    /// Reads discussion posts and post mentions attached to an object.
    /// </summary>
    public class DiscussionDataManager
    {
        /// <summary>
        /// Returns all posts connected to AQuA object given by its ID.
        /// </summary>
        public static IList<Post> GetPostsByBaseObjectId(int _baseObjectId, bool _initializeUsers)
        {
            // join with users to prevet 1+N problenms
            ICriteria crit = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(Post))
                .Add(Restrictions.Eq("BaseObjectId", _baseObjectId));
            if (_initializeUsers)
            {
                // Fetching Creator and LastEditor in the same query avoids one extra query per
                // post.
                crit.Fetch(SelectMode.Fetch, "Creator");
                crit.Fetch(SelectMode.Fetch, "LastEditor");
            }
            return  crit.List<Post>();
        }

        /// <summary>
        /// Returns specific subset of posts connected to AQuA object given by its ID.
        /// </summary>
        public static IList<Post> GetPostsByBaseObjectIdWithPagination(int _baseObjectId, bool _initializeUsers, int _firstResult, int _maxResults, bool _ascending)
        {
            // build query
            IQueryOver<Post, Post> q = NHibernateHelper.GetCurrentSession().QueryOver<Post>()
                .Where(post => post.BaseObjectId == _baseObjectId);
            
            // ordering
            if (_ascending)
            {
                // Order is applied before Skip and Take so that pages are stable by post number.
                q = q.OrderBy(post => post.PostNumber).Asc;
            }
            else
            {
                q = q.OrderBy(post => post.PostNumber).Desc;
            }

            // pagination
            q.Skip(_firstResult).Take(_maxResults);

            // joins
            if (_initializeUsers)
            {
                q = q.Fetch(SelectMode.Fetch, post => post.Creator);
                q = q.Fetch(SelectMode.Fetch, post => post.LastEditor);
            }

            // execute and return
            IList<Post> res = q.List<Post>();
            return res;
        }

        /// <summary>
        /// Returns count of all the posts connected to AQuA object given by its ID.
        /// </summary>
        public static int GetPostsCountForBaseObject(int _baseObjectId)
        {
            // Distinct post numbers are counted, so duplicate numbers count once.
            int? count = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(Post))
                .Add(Restrictions.Eq("BaseObjectId", _baseObjectId))
                .SetProjection(Projections.CountDistinct("PostNumber"))
                .UniqueResult<int?>();
            if (!count.HasValue)
            {
                return 0;
            }
            return count.Value;
        }


        public static int GetNextPostNumberForBaseObject(int _baseObjectId)
        {
            int? nextNumber = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select max(p.PostNumber) from Post p where p.BaseObjectId = :baseObjectId")
                .SetParameter<int>("baseObjectId", _baseObjectId)
                .UniqueResult<int?>();

            // With no posts yet the maximum is null, so numbering starts at 1; otherwise it is
            // max+1, for example 7 becomes 8.
            if (!nextNumber.HasValue)
            {
                return 1;
            }
            return nextNumber.Value + 1;
        }


        public static IList<Post> GetRecentlyModifiedPostsByBaseObjectId(int _baseObjectId, DateTime _modifiedAfter, bool _initializeUsers)
        {
            // join with users to prevet 1+N problems
            ICriteria crit = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(Post))
                .Add(Restrictions.Eq("BaseObjectId", _baseObjectId))
                .Add(Restrictions.Gt("DateModified", _modifiedAfter))
                .AddOrder(Order.Asc("DateModified"));
            
            if (_initializeUsers)
            {
                crit.Fetch(SelectMode.Fetch, "Creator");
                crit.Fetch(SelectMode.Fetch, "LastEditor");
            }
            return crit.List<Post>();
        }


        /// <summary>
        /// Refreshes entity state loaded from DB, rollbacks changes done so far in this session. Used in concurrent tests.
        /// </summary>
        public static void FixTimeStampValues(Post _post)
        {
            // Refresh reloads the post from the database and discards unsaved changes to it in
            // this session.
            NHibernateHelper.GetCurrentSession().Refresh(_post);
        }


        /// <returns>List of unprocessed notifications / all notifications.</returns>
        public static IList<PostMention> GetPostMentionsForUser(int _userId, bool _onlyNew)
        {
            ICriteria crit = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(PostMention))
                .Add(Restrictions.Eq("User.Id", _userId));

            if (_onlyNew)
            {
                // With _onlyNew, only mentions still in CREATED status are returned.
                crit.Add(Restrictions.Eq("Status", PostMentionStatus.CREATED));
            }

            return crit.List<PostMention>();
        }

        public static Post GetPostById(int _postId)
        {
            Post res = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(Post))
                .Add(Restrictions.Eq("Id", _postId))
                .UniqueResult<Post>();

            return res;
        }
    }
}
