using System;

namespace aqua.Dto.Workflow
{
    [Serializable]
    public class WorkflowDefinition
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual int ProjectTemplateId { get; set; }
        /// <summary>Item type (number of ObjectType) the workflow is for.</summary>
        public virtual int ObjectTypeId { get; set; }
        public virtual string Name { get; set; }
        public virtual bool Active { get; set; }
        /// <summary>The workflow as the workflow editor stores it.</summary>
        public virtual string Definition { get; set; }

        /// <summary>An unsaved copy (Id 0, Version 0).</summary>
        public virtual WorkflowDefinition GetTransientCopy()
        {
            var copy = (WorkflowDefinition)MemberwiseClone();
            copy.Id = 0;
            copy.Version = 0;
            return copy;
        }
    }
}
