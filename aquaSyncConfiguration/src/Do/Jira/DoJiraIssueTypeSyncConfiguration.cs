/*
 * Wraps one saved issue type configuration for the wizard pages. The constructor fills in missing
 * mapping lists. The saved-value properties read from the wrapped object and, where a setter
 * exists, write straight through to it and raise a change notification. The edit properties live
 * only in this object's own fields, so values such as the Jira id field stay unchanged in the
 * wrapped configuration while a page edits them. The configuration stores strings while a page
 * picks a MappingAquaFieldHolder, so turning one into the other happens outside this class.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.SyncJira.Configuration;
using aquaSyncConfiguration.Data;

namespace aquaSyncConfiguration.Do.Jira
{
    /// <summary>
    /// Edits the issue type part of a Jira configuration. The saved values live in the wrapped
    /// <see cref="JiraIssueTypeSyncConfiguration"/>; the "...Edit" properties hold what the wizard
    /// pages chose until the controller writes them back on save.
    /// </summary>
    public class DoJiraIssueTypeSyncConfiguration : DoBase
    {
        /// <summary>
        /// The caller's object is held by reference, so every write through the saved-value setters
        /// and every change to the two mapping lists lands in that same object.
        /// </summary>
        private readonly JiraIssueTypeSyncConfiguration _Configuration;

        /// <summary>
        /// Edit state for the five aqua field choices. These fields start null and are assigned
        /// only in the setters below, never read from the wrapped configuration.
        /// </summary>
        private MappingAquaFieldHolder _JiraIdFieldInAquaEdit;
        private MappingAquaFieldHolder _JiraVersionFieldInAquaEdit;
        private MappingAquaFieldHolder _ParentIssueFieldInAquaEdit;
        private MappingAquaFieldHolder _JiraLinkFieldEdit;
        private MappingAquaFieldHolder _SyncTimeFieldInAquaEdit;
        private string _ConditionFieldInAquaEdit;
        /// <summary>
        /// Starts at 0 until a page sets it; the saved ConditionValueInAqua is not read into it
        /// here.
        /// </summary>
        private int _ConditionValueInAquaEdit;

        /// <summary>
        /// The configuration must not be null, since its lists are read at once. A null
        /// FieldMappings or TransitionMappings is replaced by an empty list, so the two list
        /// getters return a list right after construction; lists that already exist are kept with
        /// their entries.
        /// </summary>
        public DoJiraIssueTypeSyncConfiguration(JiraIssueTypeSyncConfiguration _configuration)
        {
            _Configuration = _configuration;
            if (_Configuration.FieldMappings == null)
            {
                _Configuration.FieldMappings = new List<JiraFieldMapping>();
            }
            if (_Configuration.TransitionMappings == null)
            {
                _Configuration.TransitionMappings = new List<JiraTransitionMapping>();
            }
        }

        #region Saved values
        /// <summary>
        /// The setter writes into the wrapped configuration first and then notifies, so a bound
        /// control that re-reads the property sees the new value.
        /// </summary>
        public ObjectType aquaObjectType
        {
            get { return _Configuration.aquaObjectType; }
            set { _Configuration.aquaObjectType = value; OnPropertyChanged("aquaObjectType"); }
        }

        public long? JiraIssueTypeId
        {
            get { return _Configuration.JiraIssueTypeId; }
            set { _Configuration.JiraIssueTypeId = value; OnPropertyChanged("JiraIssueTypeId"); }
        }

        public string JiraIssueTypeName
        {
            get { return _Configuration.JiraIssueTypeName; }
            set { _Configuration.JiraIssueTypeName = value; OnPropertyChanged("JiraIssueTypeName"); }
        }

        public bool JiraIssueTypeIsSubTask
        {
            get { return _Configuration.JiraIssueTypeIsSubTask; }
            set { _Configuration.JiraIssueTypeIsSubTask = value; OnPropertyChanged("JiraIssueTypeIsSubTask"); }
        }

        /// <summary>
        /// There is no setter here: the page edits JiraIdFieldInAquaEdit instead, and this keeps
        /// returning the stored value until the wrapped configuration itself changes. The same
        /// holds for the other read-only saved values below.
        /// </summary>
        public string JiraIdFieldInAqua
        {
            get { return _Configuration.JiraIdFieldInAqua; }
        }

        public string JiraVersionFieldInAqua
        {
            get { return _Configuration.JiraVersionFieldInAqua; }
        }

        public string ParentIssueFieldInAqua
        {
            get { return _Configuration.ParentIssueFieldInAqua; }
        }

        public string JiraLinkField
        {
            get { return _Configuration.JiraLinkField; }
        }

        public string SyncTimeFieldInAqua
        {
            get { return _Configuration.SyncTimeFieldInAqua; }
        }

        public string ConditionFieldInAqua
        {
            get { return _Configuration.ConditionFieldInAqua; }
        }

        public int ConditionValueInAqua
        {
            get { return _Configuration.ConditionValueInAqua; }
        }

        /// <summary>
        /// Returns the configuration's own list, so adding or removing mappings here changes what
        /// is saved. No change notification is raised for such edits.
        /// </summary>
        public List<JiraFieldMapping> JiraFieldMappings
        {
            get { return _Configuration.FieldMappings; }
        }

        public List<JiraTransitionMapping> TransitionMappings
        {
            get { return _Configuration.TransitionMappings; }
        }
        #endregion

        #region Edited values
        public MappingAquaFieldHolder JiraIdFieldInAquaEdit
        {
            get { return _JiraIdFieldInAquaEdit; }
            set { _JiraIdFieldInAquaEdit = value; OnPropertyChanged("JiraIdFieldInAquaEdit"); }
        }

        public MappingAquaFieldHolder JiraVersionFieldInAquaEdit
        {
            get { return _JiraVersionFieldInAquaEdit; }
            set { _JiraVersionFieldInAquaEdit = value; OnPropertyChanged("JiraVersionFieldInAquaEdit"); }
        }

        public MappingAquaFieldHolder ParentIssueFieldInAquaEdit
        {
            get { return _ParentIssueFieldInAquaEdit; }
            set { _ParentIssueFieldInAquaEdit = value; OnPropertyChanged("ParentIssueFieldInAquaEdit"); }
        }

        public MappingAquaFieldHolder JiraLinkFieldEdit
        {
            get { return _JiraLinkFieldEdit; }
            set { _JiraLinkFieldEdit = value; OnPropertyChanged("JiraLinkFieldEdit"); }
        }

        public MappingAquaFieldHolder SyncTimeFieldInAquaEdit
        {
            get { return _SyncTimeFieldInAquaEdit; }
            set { _SyncTimeFieldInAquaEdit = value; OnPropertyChanged("SyncTimeFieldInAquaEdit"); }
        }

        public string ConditionFieldInAquaEdit
        {
            get { return _ConditionFieldInAquaEdit; }
            set { _ConditionFieldInAquaEdit = value; OnPropertyChanged("ConditionFieldInAquaEdit"); }
        }

        public int ConditionValueInAquaEdit
        {
            get { return _ConditionValueInAquaEdit; }
            set { _ConditionValueInAquaEdit = value; OnPropertyChanged("ConditionValueInAquaEdit"); }
        }
        #endregion
    }
}
