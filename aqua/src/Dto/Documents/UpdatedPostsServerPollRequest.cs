/*
 * Poll request for the posts of one item modified after a given time.
 */
using System;
using aqua.Dto.Polling;

namespace aqua.Dto.Documents
{
    [Serializable]
    public class UpdatedPostsServerPollRequest : ServerPollRequest
    {
        public virtual int BaseObjectId { get; set; }
        public virtual DateTime ModifiedAfter { get; set; }
    }
}
