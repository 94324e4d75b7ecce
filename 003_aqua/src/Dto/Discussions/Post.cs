using System;
using System.Collections.Generic;
using aqua.Dto.Attachments;

namespace aqua.Dto.Discussions
{
    [Serializable]
    public class Post
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual int BaseObjectId { get; set; }
        public virtual int PostNumber { get; set; }
        public virtual string Content { get; set; }
        public virtual string ContentPlainText { get; set; }
        public virtual IList<ScreenShotInfo> ScreenShots { get; set; }
        public virtual IList<PostMention> Mentions { get; set; }
        public virtual User Creator { get; set; }
        public virtual User LastEditor { get; set; }
        public virtual DateTime DateCreated { get; set; }
        public virtual DateTime DateModified { get; set; }
        public virtual bool Deleted { get; set; }
    }
}
