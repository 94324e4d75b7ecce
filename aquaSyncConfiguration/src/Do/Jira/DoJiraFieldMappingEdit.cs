using aqua.SyncJira.Configuration;
using aquaSyncConfiguration.Common.Jira;
using aquaSyncConfiguration.Data;
using JIRC.Domain;

namespace aquaSyncConfiguration.Do.Jira
{
    /// <summary>
    /// One row of the field mapping editor: a Jira field, the aqua field it is mapped to and the
    /// direction, plus the check results the page shows.
    /// </summary>
    public class DoJiraFieldMappingEdit : DoBase
    {
        private MappingAquaFieldHolder _AquaItemField;
        private JiraFieldSyncDirection _FieldSyncDirection;

        /// <summary>
        /// Takes id, name and the best guess of the category, read-only and mandatory state from
        /// the Jira field.
        /// </summary>
        public DoJiraFieldMappingEdit(Field _jiraField, bool _isSoap)
        {
            bool isReadOnly, mandatory, isCustomString, isSprint;
            JiraField = _jiraField;
            JiraFieldId = _jiraField.Id;
            JiraFieldName = _jiraField.Name;
            FieldCategory = JiraConfigurationHelper.MapJiraTypeToFieldCategory(_jiraField, out isReadOnly, out mandatory, out isCustomString, out isSprint, _isSoap);
            JiraFieldReadOnly = isReadOnly;
            // A field Jira does not let write can only be taken over to aqua.
            FieldSyncDirection = isReadOnly ? JiraFieldSyncDirection.ToAquaOnly : JiraFieldSyncDirection.Bidirectional;
            JiraFieldMandatory = mandatory;
            JiraFieldCustomString = isCustomString;
            JiraFieldIsSprint = isSprint;
            VisibleOnAnyScreen = true;
            CorrectAquaField = true;
            CorrectJiraField = true;
            CorrectMappingDirection = true;
        }

        public Field JiraField { get; private set; }

        public string JiraFieldId { get; private set; }

        public string JiraFieldName { get; private set; }

        /// <summary>
        /// What the field mapping page's "Jira Field" column shows: the field's name and id.
        /// </summary>
        public string JiraFieldNameId
        {
            get { return JiraFieldName + " (" + JiraFieldId + ")"; }
        }

        public JiraFieldCategory FieldCategory { get; set; }

        public bool JiraFieldReadOnly { get; set; }

        public bool JiraFieldMandatory { get; set; }

        public bool JiraFieldCustomString { get; set; }

        public bool JiraFieldIsSprint { get; set; }

        /// <summary>
        /// False when the field is on none of the screens of the issue type; the grid hides such
        /// rows.
        /// </summary>
        public bool VisibleOnAnyScreen { get; set; }

        public MappingAquaFieldHolder AquaItemField
        {
            get { return _AquaItemField; }
            set { _AquaItemField = value; OnPropertyChanged("AquaItemField"); }
        }

        public JiraFieldSyncDirection FieldSyncDirection
        {
            get { return _FieldSyncDirection; }
            set { _FieldSyncDirection = value; OnPropertyChanged("FieldSyncDirection"); }
        }

        public bool AutoMapped { get; set; }

        public bool CorrectAquaField { get; set; }

        public bool CorrectJiraField { get; set; }

        public bool CorrectMappingDirection { get; set; }
    }
}
