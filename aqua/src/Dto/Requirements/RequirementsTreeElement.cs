using System;

namespace aqua.Dto.Requirements
{
    /// <summary>
    /// A requirement in a tree view: id, name, parent id (0 for a top requirement) and position
    /// among its siblings.
    /// </summary>
    [Serializable]
    public class RequirementsTreeElement
    {
        public RequirementsTreeElement(int _id, string _name, int _parentId, int _childPosition)
        {
            Id = _id;
            Name = _name;
            ParentId = _parentId;
            ChildPosition = _childPosition;
        }

        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual int ParentId { get; set; }

        public virtual int ChildPosition { get; set; }
    }
}
