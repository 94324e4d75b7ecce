using System;
using System.Collections.Generic;

namespace aqua.Dto.Tree
{
    /// <summary>
    /// The folders of a project.
    /// </summary>
    [Serializable]
    public class ProjectTree
    {
        public virtual int ProjectId { get; set; }

        public virtual IList<ProjectFolder> ProjectFolders { get; set; }

        /// <summary>
        /// A copy with its own folder list (the folders themselves are shared).
        /// </summary>
        public virtual ProjectTree GetCopy()
        {
            return new ProjectTree
            {
                ProjectId = ProjectId,
                ProjectFolders = ProjectFolders != null ? new List<ProjectFolder>(ProjectFolders) : null,
            };
        }
    }
}
