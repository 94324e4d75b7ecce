using System;

namespace aqua.Dto.Bookmark
{
    /// <summary>
    /// An item a user bookmarked.
    /// </summary>
    [Serializable]
    public class UserItemBookmark
    {
        public virtual int Id { get; set; }

        public virtual int UserId { get; set; }

        public virtual int ProjectId { get; set; }

        /// <summary>
        /// Id of the bookmarked item.
        /// </summary>
        public virtual int ObjectId { get; set; }

        /// <summary>
        /// True if both bookmarks point to the same item.
        /// </summary>
        public virtual bool IsSameItem(UserItemBookmark _other)
        {
            return _other != null && _other.ObjectId == ObjectId;
        }
    }
}
