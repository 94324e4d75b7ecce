/*
 * Carries the key and extra text of a Jira issue taken from a relation, for an item's Jira list in
 * a report.
 */
using System;
using aqua.Dto.Relations;

namespace aqua.Dto.Reports.Store
{
    [Serializable]
    public class JiraIssueReportItem
    {
        /// <summary>A Jira issue an item refers to, for reports.</summary>
        public JiraIssueReportItem() { }

        public JiraIssueReportItem(Relation _relation)
        {
            IssueKey = _relation.TargetId;
            // The null-conditional call keeps ExtraInfo null when the relation has no extra info,
            // instead of throwing.
            ExtraInfo = _relation.TargetExtraInfo?.ToString();
        }

        public virtual string IssueKey { get; set; }
        public virtual string ExtraInfo { get; set; }
    }
}
