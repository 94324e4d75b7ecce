// Small stand-in for the JIRC library (Jira REST client), written from this project's callers.
using System.Collections.Generic;
using JIRC.Domain;

namespace JIRC
{
    /// <summary>
    /// Jira REST client: its parts reach the project and the metadata resources.
    /// </summary>
    public interface IJiraRestClient
    {
        IProjectRestClient ProjectClient { get; }

        IMetadataRestClient MetadataClient { get; }
    }

    /// <summary>
    /// Projects (rest/api/2/project).
    /// </summary>
    public interface IProjectRestClient
    {
        IEnumerable<BasicProject> GetAllProjects();

        Project GetProject(string key);
    }

    /// <summary>
    /// Server-wide metadata: issue types, priorities, resolutions and fields.
    /// </summary>
    public interface IMetadataRestClient
    {
        IEnumerable<IssueType> GetIssueTypes();

        IEnumerable<Priority> GetPriorities();

        IEnumerable<Resolution> GetResolutions();

        IEnumerable<Field> GetFields();
    }

    internal class JiraRestClient : IJiraRestClient
    {
        public JiraRestClient(JiraRestConnection connection)
        {
            ProjectClient = new ProjectRestClient(connection);
            MetadataClient = new MetadataRestClient(connection);
        }

        public IProjectRestClient ProjectClient { get; }

        public IMetadataRestClient MetadataClient { get; }
    }
}
