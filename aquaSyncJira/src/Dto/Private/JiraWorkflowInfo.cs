/*
 * Summary of a workflow: name, state and display name, plus string lists of the projects and issue
 * types it is shared with.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto.Private
{
    public class JiraWorkflowInfo
    {
        
        public List<string> sharedWithProjects{ set; get; }

        public List<string> sharedWithIssueTypes { set; get; }

        public string name { get; set; }

        public string state { get; set; }

        public string displayName { get; set; }
    }
}
