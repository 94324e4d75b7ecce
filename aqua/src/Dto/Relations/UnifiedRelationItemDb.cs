using System;

namespace aqua.Dto.Relations
{
    /// <summary>
    /// One end of a unified relation: the item, where it lives (for an execution also the folder
    /// of its plan) and whether the user may see it.
    /// </summary>
    [Serializable]
    public class UnifiedRelationItemDb
    {
        public UnifiedRelationItemDb()
        {
        }

        public UnifiedRelationItemDb(UnifiedRelationItemType _itemType, string _id, string _name, int? _projectId, int? _folderId, int? _otherProjectId, int? _otherFolderId, string _extraInfo)
        {
            ItemType = _itemType;
            Id = _id;
            Name = _name;
            ProjectId = _projectId;
            FolderId = _folderId;
            OtherProjectId = _otherProjectId;
            OtherFolderId = _otherFolderId;
            ExtraInfo = _extraInfo;
        }

        public virtual UnifiedRelationItemType ItemType { get; set; }

        public virtual string Id { get; set; }

        public virtual string Name { get; set; }

        public virtual int? ProjectId { get; set; }

        public virtual int? FolderId { get; set; }

        /// <summary>
        /// For an execution: project of the plan (test scenario) it belongs to.
        /// </summary>
        public virtual int? OtherProjectId { get; set; }

        /// <summary>
        /// For an execution: folder of the plan (test scenario) it belongs to.
        /// </summary>
        public virtual int? OtherFolderId { get; set; }

        /// <summary>
        /// What the relation stores about this end (e.g. the step index of an execution).
        /// </summary>
        public virtual string ExtraInfo { get; set; }

        public virtual aqua.Dto.RightsManagement.PermissionCheckResult CanView { get; set; }

        /// <summary>
        /// The end type of a base object of the type.
        /// </summary>
        public static UnifiedRelationItemType FromObjectType(ObjectType _objectType)
        {
            UnifiedRelationItemType itemType;
            return Enum.TryParse(_objectType.ToString(), out itemType) ? itemType : UnifiedRelationItemType.Unknown;
        }

        /// <summary>
        /// The end type of a stored relation end type.
        /// </summary>
        public static UnifiedRelationItemType FromRelationItemType(RelationItemType _relationItemType)
        {
            UnifiedRelationItemType itemType;
            return Enum.TryParse(_relationItemType.ToString(), out itemType) ? itemType : UnifiedRelationItemType.Unknown;
        }
    }
}
