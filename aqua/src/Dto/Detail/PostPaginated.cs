/*
 * Holds a page of posts together with a separate post count.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.Discussions;

namespace aqua.Dto.Detail
{
    [Serializable]
    public class PostPaginated
    {
        public virtual IList<Post> Posts { get; set; }
        public virtual int PostsCount { get; set; }
    }
}
