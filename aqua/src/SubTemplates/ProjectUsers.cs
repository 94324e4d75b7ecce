using System;
using System.Collections.Generic;
using aqua.Dto.RightsManagement;

namespace aqua.SubTemplates
{
    /// <summary>
    /// The users assigned to a project (cached per project).
    /// </summary>
    [Serializable]
    public class ProjectUsers
    {
        public IList<ProjectUserAssignment> ProjectUserAssignments { get; set; } = new List<ProjectUserAssignment>();
    }
}
