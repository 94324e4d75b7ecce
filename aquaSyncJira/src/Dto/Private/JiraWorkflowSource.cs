/*
 * A starting status and the list of targets reachable from it.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto.Private
{
    public class JiraWorkflowSource
    {
        public JiraStatus fromStatus { get; set; }
        public List<JiraWorkflowTarget>targets { get; set; }
    }
}
