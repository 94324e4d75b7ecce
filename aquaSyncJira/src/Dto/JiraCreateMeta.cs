/*
 * Create metadata holder that finds an issue type by project key and issue type id.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraCreateMeta
    {
        private List<JiraProject> _Projects;
        public List<JiraProject> projects
        {
            get { return _Projects; }
            set { _Projects = value; }
        }

        /// <summary>
        /// Returns the first issue type whose id matches, inside a project whose key matches, and
        /// puts that project's id in _projectId. If nothing matches, both results are null:
        /// _projectId is set on each key match but reset to null at the end. The projects list and
        /// each matching project's issuetypes must not be null.
        /// </summary>
        public JiraIssuetype GetIssueType(string _projectKey, string _issueTypeId, out string _projectId)
        {
            foreach (JiraProject currentProject in _Projects)
            {
                if (currentProject.key == _projectKey)
                {
                    _projectId = currentProject.id;
                    foreach (JiraIssuetype currentIssueType in currentProject.issuetypes)
                    {
                        if (currentIssueType.id == _issueTypeId)
                        {
                            return currentIssueType;
                        }
                    }
                }
            }
            _projectId = null;
            return null;
        }
    }
}
