/*
 * Names a batch operation's items by query: one object type in a project folder, a filter string,
 * and recursion and archived flags.
 */
using System;

namespace aqua.Dto.BaseObject
{
    [Serializable]
    public class BatchOperationByFilterRequest
    {
        public virtual int ProjectId { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual int FolderId { get; set; }
        public virtual bool Recursive { get; set; }
        public virtual string Filter { get; set; }
        public virtual bool IncludeArchived { get; set; }
    }
}
