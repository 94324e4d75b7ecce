/*
 * Builds the event that reports changed discussion posts of an item. Every public factory ends in
 * Create, which fills all properties. The single-post factories wrap the id in a one-element list,
 * so PostIds is a list even for one post.
 */
using System;
using System.Collections.Generic;

namespace aqua.SignalR.BackEnd
{
    /// <summary>
    /// Tells the clients of a customer that posts of an item's discussion were added, changed or deleted.
    /// </summary>
    [Serializable]
    public class DiscussionChangedSignalREvent
    {
        /// <summary>
        /// One event carries one kind of change, and it applies to all of its PostIds.
        /// </summary>
        public enum DiscussionChangeType
        {
            PostAdded,
            PostModified,
            PostDeleted
        }

        public int CustomerId { get; set; }

        /// <summary>
        /// The item whose discussion changed.
        /// </summary>
        public int BaseObjectId { get; set; }

        public DiscussionChangeType ChangeType { get; set; }

        public IList<int> PostIds { get; set; }

        public static DiscussionChangedSignalREvent CreateForAddedPost(int customerId, int baseObjectId, int postId)
        {
            return Create(customerId, baseObjectId, DiscussionChangeType.PostAdded, new List<int> { postId });
        }

        /// <summary>
        /// The caller's list is stored as given, so later changes to that list show in the event.
        /// </summary>
        public static DiscussionChangedSignalREvent CreateForAddedPosts(int customerId, int baseObjectId, IList<int> postIds)
        {
            return Create(customerId, baseObjectId, DiscussionChangeType.PostAdded, postIds);
        }

        public static DiscussionChangedSignalREvent CreateForModifiedPost(int customerId, int baseObjectId, int postId)
        {
            return Create(customerId, baseObjectId, DiscussionChangeType.PostModified, new List<int> { postId });
        }

        /// <summary>
        /// isNew picks the change type: for example, isNew false with post 7 gives ChangeType
        /// PostModified and PostIds [7].
        /// </summary>
        public static DiscussionChangedSignalREvent CreateForAddedOrModifiedPost(int customerId, int baseObjectId, int postId, bool isNew)
        {
            return isNew ? CreateForAddedPost(customerId, baseObjectId, postId) : CreateForModifiedPost(customerId, baseObjectId, postId);
        }

        public static DiscussionChangedSignalREvent CreateForDeletedPost(int customerId, int baseObjectId, int postId)
        {
            return Create(customerId, baseObjectId, DiscussionChangeType.PostDeleted, new List<int> { postId });
        }

        /// <summary>
        /// Sets all four properties, so every factory returns a fully filled event.
        /// </summary>
        private static DiscussionChangedSignalREvent Create(int customerId, int baseObjectId, DiscussionChangeType changeType, IList<int> postIds)
        {
            return new DiscussionChangedSignalREvent
            {
                CustomerId = customerId,
                BaseObjectId = baseObjectId,
                ChangeType = changeType,
                PostIds = postIds
            };
        }
    }
}
