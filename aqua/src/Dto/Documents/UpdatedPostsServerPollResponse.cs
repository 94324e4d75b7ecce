/*
 * Poll answer carrying the updated posts as full Post objects, including content and mentions.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.Discussions;
using aqua.Dto.Polling;

namespace aqua.Dto.Documents
{
    [Serializable]
    public class UpdatedPostsServerPollResponse : ServerPollResponse
    {
        public virtual List<Post> UpdatedPosts { get; set; }
    }
}
