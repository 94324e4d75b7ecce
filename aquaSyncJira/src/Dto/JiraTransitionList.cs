/*
 * Wraps the list of transitions, which is null until assigned.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraTransitionList
    {
        public List<JiraTransition> transitions { get; set; }
    }
}
