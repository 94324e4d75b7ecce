/*
 * Server poll request asking for the edit-lock state of one item.
 */
using System;
using aqua.Dto.Polling;

namespace aqua.Dto.Documents
{
    [Serializable]
    public class BaseObjectEditLockPollRequest : ServerPollRequest
    {
        public virtual int BaseObjectId { get; set; }
    }
}
