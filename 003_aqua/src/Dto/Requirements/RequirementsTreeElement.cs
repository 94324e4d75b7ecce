using System;

namespace aqua.Dto.Requirements
{
    /// <summary>
    /// A requirement in a tree view: id and parent id (0 for a top requirement).
    /// </summary>
    [Serializable]
    public class RequirementsTreeElement
    {
        public virtual int Id { get; set; }

        public virtual int ParentId { get; set; }
    }
}
