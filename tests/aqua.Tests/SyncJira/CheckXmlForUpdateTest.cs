/*
 * Tests the Jira sync module's update check: changing only the server port, password, sync type,
 * field direction and id field yields no messages, while changing any one project or issue-type
 * setting yields exactly that setting's message. Each case edits the same stored XML by plain
 * string replacement.
 */
using System.Collections.Generic;
using aqua.Sync;
using Xunit;

namespace aqua.Tests.SyncJira
{
    /// <summary>
    /// The check a saved Jira sync configuration passes before it replaces the stored one
    /// (SyncJira.CheckXmlForUpdate): the settings the existing sync items depend on are fixed,
    /// everything else may change.
    /// </summary>
    public class CheckXmlForUpdateTest
    {
        /// <summary>
        /// Every token replaced below occurs once in this string, so each replacement changes
        /// exactly one setting.
        /// </summary>
        private const string StoredXml =
            "<JiraSyncConfiguration AquaUserLogin=\"syncuser\" JiraSyncType=\"Full\" JiraServer=\"http://127.0.0.1:8089/\" " +
            "JiraProjectName=\"Project\" JiraProjectKey=\"PRJ\" JiraLogin=\"sync\" JiraPassword=\"pw\">" +
            "<JiraIssueTypeSyncConfiguration JiraIssueTypeName=\"Bug\"><aquaObjectType>Defect</aquaObjectType>" +
            "<JiraIdFieldInAqua>CustomField1</JiraIdFieldInAqua><JiraIssueTypeId>1</JiraIssueTypeId><FieldMappings>" +
            "<JiraFieldMapping AquaItemFieldProperty=\"Status\" JiraItemFieldName=\"Status\" JiraItemFieldId=\"status\" FieldSyncDirection=\"Bidirectional\" />" +
            "</FieldMappings></JiraIssueTypeSyncConfiguration></JiraSyncConfiguration>";

        [Fact]
        public void ProjectAndIssueTypeAreFixedOtherSettingsMayChange()
        {
            // The server builds the module by its parameterless constructor; the check needs none of its services.
            ISyncModule module = new aqua.SyncJira.SyncJira(null, null, null, null, null, null, null);

            // Five settings change together here: server port, Jira password, sync type, field
            // sync direction and the aqua field holding the Jira id.
            string otherSettings = StoredXml.Replace("8089", "8090").Replace("\"pw\"", "\"secret\"").Replace("\"Full\"", "\"OnlyCreatedInAqua\"")
                .Replace("Bidirectional", "ToJiraOnly").Replace("CustomField1", "CustomField2");
            Assert.Empty(module.CheckXmlForUpdate(StoredXml, otherSettings));

            // The key is the substring to replace; the first value is its replacement and the
            // second is the message expected.
            var fixedSettings = new Dictionary<string, string[]>
            {
                ["\"PRJ\""] = new[] { "\"OTHER\"", "Jira project key can not be changed." },
                ["\"Project\""] = new[] { "\"Other project\"", "Jira project can not be changed." },
                [">Defect<"] = new[] { ">Requirement<", "Aqua element type can not be changed in jira sync." },
                [">1<"] = new[] { ">2<", "Jira issue type ID can not be changed." },
                ["\"Bug\""] = new[] { "\"Story\"", "Jira issue type can not be changed." },
            };
            foreach (var change in fixedSettings)
            {
                // Comparing with a one-element array fails on an extra message as well as on a
                // wrong or missing one.
                Assert.Equal(new[] { change.Value[1] }, module.CheckXmlForUpdate(StoredXml, StoredXml.Replace(change.Key, change.Value[0])));
            }
        }
    }
}
