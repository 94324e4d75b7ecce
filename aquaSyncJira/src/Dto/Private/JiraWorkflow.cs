/*
 * A workflow's name and description with its sources, each made of a from-status and its targets.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto.Private
{
    public class JiraWorkflow
    {
        public string name { get; set; }

        public string description { get; set; } 

        public List<JiraWorkflowSource> sources { get; set; }
    }
}
