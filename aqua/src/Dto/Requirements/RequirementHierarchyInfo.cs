using System;

namespace aqua.Dto.Requirements
{
    /// <summary>
    /// A requirement's place in the tree: its id, its parent (0 for none) and its position among
    /// the parent's children.
    /// </summary>
    [Serializable]
    public class RequirementHierarchyInfo
    {
        public RequirementHierarchyInfo()
        {
        }

        public RequirementHierarchyInfo(Requirement _requirement)
        {
            Id = _requirement.Id;
            ParentId = _requirement.Parent != null ? _requirement.Parent.Id : 0;
            ChildPosition = _requirement.ChildPosition;
        }

        public virtual int Id { get; set; }

        public virtual int ParentId { get; set; }

        public virtual int ChildPosition { get; set; }
    }
}
