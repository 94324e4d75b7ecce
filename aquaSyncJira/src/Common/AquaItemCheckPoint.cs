using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.SyncJira.Configuration;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// Represents a point in time, as well as Aqua Item changes compared to the last Jira checkpoint, for a particular aqua item.
    /// This class is used to compare Jira and Aqua changes to see if there were changes in both Aqua and Jira since the last check.
    /// </summary>
    class AquaItemCheckPoint
    {
        public DateTime When { get; set; }
        public string AquaStatusIdTo { get; set; }
        public JiraFieldMapping JiraStatusFieldMapping { get; set; }

        private HashSet<String> _UpdatedFields;
        private String _Description;

        private List<AquaStringFieldValue> _AquaChangedFields { get; set; }

        public AquaItemCheckPoint(DateTime _when)
        {
            this.When = _when;
            this._AquaChangedFields = new List<AquaStringFieldValue>();
            this._UpdatedFields = new HashSet<string>();
            _Description = null;
            AquaStatusIdTo = null;
            JiraStatusFieldMapping = null;
        }

        /// <summary>
        /// Carries the target status along with the mapping of the status field so a status change
        /// can be checked together with field changes.
        /// </summary>
        public AquaItemCheckPoint(DateTime _when, JiraFieldMapping jiraStatusFieldMapping, String aquaStatusIdTo)
            : this(_when)
        {
            this.JiraStatusFieldMapping = jiraStatusFieldMapping;
            this.AquaStatusIdTo = aquaStatusIdTo;
        }

        public void AddChange(JiraFieldMapping _fieldMapping, string _value)
        {
            // The first value recorded for a field wins; later changes to the same
            // AquaItemFieldProperty are dropped.
            if (this._UpdatedFields.Contains(_fieldMapping.AquaItemFieldProperty))
                return;
            this._UpdatedFields.Add(_fieldMapping.AquaItemFieldProperty);
            this._AquaChangedFields.Add(new AquaStringFieldValue(_fieldMapping, _value));
        }

        public List<AquaStringFieldValue> GetChanges()
        {
            // Returns the live list, not a copy, so callers can change the checkpoint's contents.
            return this._AquaChangedFields;
        }

        public String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                // Write-once: after the first non-null value is set, later assignments are
                // ignored.
                if (_Description == null)
                    _Description = value;
            }
        }

        public bool HasChanges
        {
            get
            {
                // A description alone is enough to count as a change, even when no field values
                // were recorded.
                return (_Description != null || this._AquaChangedFields.Count > 0);
            }
        }
    }
}
