using System;
using System.Collections.Generic;
using aqua.Dto.Agile;
using aqua.Dto.Customization;
using aqua.Dto.History;
using aqua.Dto.Interfaces;

namespace aqua.Dto
{
    /// <summary>
    /// The columns every item (test case, requirement, defect, scenario, script) shares, without its
    /// texts and attachments (table BaseObject).
    /// </summary>
    [Serializable]
    public class aquaThinBaseObject : aquaElement, IaquaThinBaseObject, IObjectWithId
    {
        #region Formatted ids

        /// <summary>
        /// Number of digits of the numeric part of a formatted id; shorter ids are padded with zeros.
        /// </summary>
        private const int FORMATTED_ID_LENGTH = 6;

        /// <summary>
        /// Prefix of the formatted id per item type, indexed by the number of the <see cref="ObjectType"/>.
        /// </summary>
        public static readonly Dictionary<int, string> _ObjectTypePrefixes = new Dictionary<int, string>
        {
            { (int)ObjectType.TestCase, "TC" },
            { (int)ObjectType.Defect, "DF" },
            { (int)ObjectType.Requirement, "RQ" },
            { (int)ObjectType.TestScenario, "TS" },
            { (int)ObjectType.Script, "SC" },
            { (int)ObjectType.ProjectPlan, "PP" },
            { (int)ObjectType.TestJobExecution, "EX" },
        };

        /// <summary>
        /// The prefix of the formatted ids of an item type, empty for types that have none.
        /// </summary>
        public static string GetObjectTypePrefix(ObjectType _objectType)
        {
            string prefix;
            return _ObjectTypePrefixes.TryGetValue((int)_objectType, out prefix) ? prefix : string.Empty;
        }

        /// <summary>
        /// Number of digits of the numeric part of a formatted id.
        /// </summary>
        public static int GetLengthOfFormattedId()
        {
            return FORMATTED_ID_LENGTH;
        }

        /// <summary>
        /// The id as the user sees it: type prefix followed by the id padded with zeros, e.g. TC000042.
        /// </summary>
        public static string FormatId(int _id, ObjectType _objectType)
        {
            return GetObjectTypePrefix(_objectType) + _id.ToString().PadLeft(FORMATTED_ID_LENGTH, '0');
        }

        /// <summary>
        /// Formatted id and name, separated by a blank (e.g. "TC000042 Login works").
        /// </summary>
        public static string GetFullName(int _id, ObjectType _objectType, string _name)
        {
            return FormatId(_id, _objectType) + " " + _name;
        }

        /// <summary>
        /// The formatted id of this item.
        /// </summary>
        public virtual string FormatId()
        {
            return FormatId(Id, ObjectType);
        }

        #endregion

        #region Properties

        [Property]
        public virtual int Id { get; set; }

        [Property(PropertyType = AquaElementPropertyType.Text)]
        [History(IncludeDiff = true)]
        public virtual string Name { get; set; }

        [Property]
        public virtual ObjectType ObjectType { get; set; }

        [Property]
        public virtual int ProjectId { get; set; }

        [Property]
        public virtual int ProjectFolderId { get; set; }

        public virtual bool InRecycleBin { get; set; }

        [Property]
        public virtual bool Archived { get; set; }

        /// <summary>
        /// Optimistic-locking version, raised with every save.
        /// </summary>
        [Property]
        public virtual int Version { get; set; }

        /// <summary>
        /// Raised whenever the item or something that belongs to it changes.
        /// </summary>
        [Property]
        public virtual int OperationNumber { get; set; }

        [Property]
        public virtual int SubOperationNumber { get; set; }

        [Property]
        public virtual DateTime? LastModifiedDateTime { get; set; }

        [Property]
        public virtual DateTime? DateCreatedDateTime { get; set; }

        public virtual long CustomOrder { get; set; }

        public virtual string Guid { get; set; } = System.Guid.NewGuid().ToString();

        [Property(PropertyType = AquaElementPropertyType.Sprint)]
        [History(PropertyType = HistoryPropertyType.Sprint, IncludeDiff = true)]
        public virtual Sprint Sprint { get; set; }

        /// <summary>
        /// Id of the status value (a FieldValue of the item type's status value set).
        /// </summary>
        [Property(PropertyType = AquaElementPropertyType.DropDown)]
        [History(PropertyType = HistoryPropertyType.SingleValueField, IncludeDiff = true)]
        public virtual int Status { get; set; }

        /// <summary>
        /// Id of the item version value (a FieldValue of the version value set).
        /// </summary>
        [Property(PropertyType = AquaElementPropertyType.DropDown)]
        public virtual int ItemVersion { get; set; }

        [Property(PropertyType = AquaElementPropertyType.User)]
        public virtual User Owner { get; set; }

        [Property(PropertyType = AquaElementPropertyType.User)]
        public virtual User AssignedTo { get; set; }

        public virtual bool HasDependency { get; set; }

        public virtual bool HasNotification { get; set; }

        public virtual SyncItemStatus SyncStatus { get; set; }

        /// <summary>
        /// Set once the personal data of the item has been migrated.
        /// </summary>
        public virtual bool ReqPersDataMigr { get; set; }

        /// <summary>
        /// The formatted id (type prefix and padded id).
        /// </summary>
        public virtual string FormattedId
        {
            get { return FormatId(Id, ObjectType); }
        }

        /// <summary>
        /// Formatted id and name.
        /// </summary>
        public virtual string FullName
        {
            get { return GetFullName(Id, ObjectType, Name); }
        }

        #endregion
    }
}
