/*
 * Mention states; implicit values are CREATED = 0 and READ = 1.
 */
using System;

namespace aqua.Dto.Discussions
{
    [Serializable]
    public enum PostMentionStatus
    {
        CREATED,
        READ,
    }
}
