/*
 * Pairs a Jira field mapping with a string value; AquaItemCheckPoint.AddChange creates one per
 * changed field, at most one per Aqua field property.
 */
using aqua.SyncJira.Configuration;

namespace aqua.SyncJira.Common
{
    class AquaStringFieldValue
    {
        public JiraFieldMapping JiraFieldMapping { get; set; }
        public string StringValue { get; set; }

        public AquaStringFieldValue(JiraFieldMapping jiraFieldMapping, string stringValue)
        {
            this.JiraFieldMapping = jiraFieldMapping;
            this.StringValue = stringValue;
        }
    }
}
