using System;

namespace aqua.DataAccess.Application
{
    /// <summary>
    /// A project together with the project template it is said to use; the WorkflowManager checks
    /// that the template is the project's actual template before it reads the template's workflows.
    /// </summary>
    [Serializable]
    public class ProjectIdAndProjectTemplateIdHolder
    {
        public virtual int ProjectId { get; set; }

        public virtual int ProjectTemplateId { get; set; }
    }
}
