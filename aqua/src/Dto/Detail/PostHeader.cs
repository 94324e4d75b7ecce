/*
 * Holds a post's id, owning item id, version, deleted flag and modification time, without its
 * content, mentions or screenshots.
 */
using System;
using aqua.Dto.Discussions;

namespace aqua.Dto.Detail
{
    [Serializable]
    public class PostHeader
    {
        public PostHeader() { }

        /// <summary>The version data of a saved or deleted post.</summary>
        public PostHeader(Post _post)
        {
            // _post must not be null.
            Id = _post.Id;
            BaseObjectId = _post.BaseObjectId;
            Version = _post.Version;
            Deleted = _post.Deleted;
            DateModified = _post.DateModified;
        }

        public virtual int Id { get; set; }
        public virtual int BaseObjectId { get; set; }
        public virtual int Version { get; set; }
        public virtual bool Deleted { get; set; }
        /// <summary>
        /// Nullable here although Post.DateModified is not; the Post constructor always fills it.
        /// </summary>
        public virtual DateTime? DateModified { get; set; }
    }
}
