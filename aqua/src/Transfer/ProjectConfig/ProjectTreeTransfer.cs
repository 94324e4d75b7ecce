using System;
using System.Collections.Generic;
using aqua.Dto.Tree;

namespace aqua.Transfer.ProjectConfig
{
    /// <summary>
    /// The folder tree of a project as it travels to clients: all folders, parents before children.
    /// </summary>
    [Serializable]
    public class ProjectTreeTransfer
    {
        public int ProjectId { get; set; }

        public List<ProjectFolder> Folders { get; set; } = new List<ProjectFolder>();
    }
}
