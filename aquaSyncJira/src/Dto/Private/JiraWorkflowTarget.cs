/*
 * A target status, the transition name that leads to it, and the screen attached to that target.
 */
using System;

namespace aqua.SyncJira.Dto.Private
{
    public class JiraWorkflowTarget
    {
        public JiraStatus toStatus { get; set; } 
        public String transitionName { get; set; } 
        public JiraWorkflowScreen screen { get; set; }
    }
}
