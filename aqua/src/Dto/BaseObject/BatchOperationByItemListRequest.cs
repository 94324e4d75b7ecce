/*
 * Names a batch operation's items explicitly: one project, one object type and a list of ids.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.BaseObject
{
    [Serializable]
    public class BatchOperationByItemListRequest
    {
        public virtual int ProjectId { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual IList<int> ItemIds { get; set; }
    }
}
