// Small stand-in for the JIRC library (Jira REST client), written from this project's callers.
using System.Collections.Generic;

namespace JIRC.Domain
{
    /// <summary>
    /// A Jira project as listed by rest/api/2/project.
    /// </summary>
    public class BasicProject
    {
        public BasicProject(string key, long id, string name)
        {
            Key = key;
            Id = id;
            Name = name;
        }

        public string Key { get; }

        public long Id { get; }

        public string Name { get; }
    }
}

namespace JIRC
{
    using JIRC.Domain;

    /// <summary>
    /// A Jira project with its components, versions and issue types (rest/api/2/project/{key}).
    /// It stands in namespace JIRC: callers that import JIRC.Domain next to their own Project
    /// type reach this one only through "using JIRC;".
    /// </summary>
    public class Project : BasicProject
    {
        public Project(string key, long id, string name, IEnumerable<BasicComponent> components, IEnumerable<JiraVersion> versions)
            : base(key, id, name)
        {
            Components = components;
            Versions = versions;
        }

        public IEnumerable<BasicComponent> Components { get; }

        public IEnumerable<JiraVersion> Versions { get; }
    }
}
