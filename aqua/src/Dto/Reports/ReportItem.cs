using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Attachments;
using aqua.Dto.Export;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports
{
    [Serializable]
    public abstract class ReportItem
    {
        /// <summary>An item of a report or export (requirement, defect, test case, ...), wrapping its base object.</summary>
        public virtual int Id
        {
            get { return GetBaseObject()?.Id ?? 0; }
        }

        /// <summary>Attachments of the item included in the report; null until set.</summary>
        public virtual IList<HostedFileInfo> Attachments { get; set; }

        /// <summary>The item the report entry is about.</summary>
        public abstract aquaBaseObject GetBaseObject();

        public virtual void SetAttachments(IList<HostedFileInfo> _attachments)
        {
            Attachments = _attachments;
        }

        /// <summary>Jira issues the item refers to; null until set.</summary>
        public virtual List<aqua.Dto.Reports.Store.JiraIssueReportItem> RelatedJiraIssues { get; set; }

        public virtual void SetRelatedJiraIssues(List<aqua.Dto.Reports.Store.JiraIssueReportItem> _relatedJiraIssues)
        {
            RelatedJiraIssues = _relatedJiraIssues;
        }

        /// <summary>The sub items (test steps, enclosures, test jobs) of the kind; none by default.</summary>
        public virtual IEnumerable<object> GetSubItems(ImportExportSpecialFieldType _type)
        {
            return Enumerable.Empty<object>();
        }
    }
}
