using System;

namespace aqua.Dto.Discussions
{
    [Serializable]
    public class PostMention
    {
        /// <summary>A user mentioned in a post; CREATED until the user has seen it.</summary>
        public virtual int Id { get; set; }
        public virtual Post Post { get; set; }
        public virtual User User { get; set; }
        public virtual PostMentionStatus Status { get; set; }
    }
}
