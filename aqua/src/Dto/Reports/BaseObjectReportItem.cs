using System;
using aqua.Dto.Customization;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// A report item of an item type (requirement, defect, test case, test scenario). Besides the item itself it
    /// offers the item's fields as display texts under the item's property names (field values, users and
    /// sprints by name), which the report designer and the export read by name. The texts come from the
    /// resolver the report hands on; without a resolver ids are given as numbers.
    /// </summary>
    [Serializable]
    public abstract class BaseObjectReportItem : ReportItem
    {
        [NonSerialized]
        private IReportItemResolver _Resolver;

        /// <summary>
        /// The resolver the display texts come from; null until the report sets one.
        /// </summary>
        public virtual IReportItemResolver GetResolver()
        {
            return _Resolver;
        }

        public virtual void SetResolver(IReportItemResolver _resolver)
        {
            _Resolver = _resolver;
        }

        #region Fields of the item

        public virtual string FormattedId
        {
            get { return GetBaseObject().FormattedId; }
        }

        public virtual string Name
        {
            get { return GetBaseObject().Name; }
        }

        public virtual int ProjectId
        {
            get { return GetBaseObject().ProjectId; }
        }

        public virtual int ProjectFolderId
        {
            get { return GetBaseObject().ProjectFolderId; }
        }

        /// <summary>
        /// Name of the item's folder (the project name for the root folder); null without a resolver.
        /// </summary>
        public virtual string FolderName
        {
            get { return _Resolver?.GetFolderName(ProjectId, ProjectFolderId); }
        }

        /// <summary>
        /// Path of the item's folder; null without a resolver.
        /// </summary>
        public virtual string FolderPath
        {
            get { return _Resolver?.GetFolderPath(ProjectId, ProjectFolderId); }
        }

        [Property(PropertyType = AquaElementPropertyType.Text, PlainTextProperty = nameof(PlainTextDescription))]
        public virtual string Description
        {
            get { return GetBaseObject().Description; }
        }

        public virtual string PlainTextDescription
        {
            get { return GetBaseObject().PlainTextDescription; }
        }

        public virtual string Status
        {
            get { return GetValueText(GetBaseObject().Status); }
        }

        public virtual string ItemVersion
        {
            get { return GetValueText(GetBaseObject().ItemVersion); }
        }

        public virtual string Owner
        {
            get { return GetUserText(GetBaseObject().Owner); }
        }

        public virtual string AssignedTo
        {
            get { return GetUserText(GetBaseObject().AssignedTo); }
        }

        public virtual string Sprint
        {
            get
            {
                var sprint = GetBaseObject().Sprint;
                if (sprint == null) return null;
                return _Resolver != null ? _Resolver.GetSprintName(sprint) : sprint.Name;
            }
        }

        public virtual DateTime? LastModifiedDateTime
        {
            get { return GetBaseObject().LastModifiedDateTime; }
        }

        public virtual DateTime? DateCreatedDateTime
        {
            get { return GetBaseObject().DateCreatedDateTime; }
        }

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText00))]
        public virtual string CustomText00 { get { return GetBaseObject().CustomText00; } }
        public virtual string CustomPlainText00 { get { return GetBaseObject().CustomPlainText00; } }

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText01))]
        public virtual string CustomText01 { get { return GetBaseObject().CustomText01; } }
        public virtual string CustomPlainText01 { get { return GetBaseObject().CustomPlainText01; } }

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText02))]
        public virtual string CustomText02 { get { return GetBaseObject().CustomText02; } }
        public virtual string CustomPlainText02 { get { return GetBaseObject().CustomPlainText02; } }

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText03))]
        public virtual string CustomText03 { get { return GetBaseObject().CustomText03; } }
        public virtual string CustomPlainText03 { get { return GetBaseObject().CustomPlainText03; } }

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText04))]
        public virtual string CustomText04 { get { return GetBaseObject().CustomText04; } }
        public virtual string CustomPlainText04 { get { return GetBaseObject().CustomPlainText04; } }

        #endregion

        #region Helpers

        /// <summary>
        /// Name of a field value (0 means no value); the id as text without a resolver or for an unknown value.
        /// </summary>
        protected virtual string GetValueText(int _valueId)
        {
            if (_valueId == 0) return null;
            return _Resolver?.GetValueName(_valueId) ?? _valueId.ToString();
        }

        protected virtual string GetUserText(User _user)
        {
            if (_user == null) return null;
            return _Resolver != null ? _Resolver.GetUserName(_user) : _user.FullName;
        }

        #endregion
    }
}
