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
        private IList<PostMention> _Mentions;
        /// <summary>
        /// NHibernate reads and writes the field. A post's saved mentions list (cascade
        /// all-delete-orphan) may not be replaced, so a list set on a post that has one fills it.
        /// </summary>
        public virtual IList<PostMention> Mentions
        {
            get { return _Mentions; }
            set
            {
                if (_Mentions == null || value == null)
                {
                    _Mentions = value;
                    return;
                }
                var mentions = new List<PostMention>(value);
                _Mentions.Clear();
                foreach (PostMention mention in mentions)
                {
                    _Mentions.Add(mention);
                }
            }
        }
        public virtual User Creator { get; set; }
        public virtual User LastEditor { get; set; }
        public virtual DateTime DateCreated { get; set; }
        public virtual DateTime DateModified { get; set; }
        public virtual bool Deleted { get; set; }
    }
}
