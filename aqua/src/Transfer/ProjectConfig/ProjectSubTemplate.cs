using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Dynamic;

namespace aqua.Transfer.ProjectConfig
{
    /// <summary>
    /// The sub template of a project folder: per item type, field values added to the project template's value sets
    /// for the items in the folder and below it.
    /// </summary>
    [Serializable]
    public class ProjectSubTemplate
    {
        public virtual int Id { get; set; }

        public virtual int ProjectId { get; set; }

        /// <summary>
        /// The folder the sub template applies to (0: the whole project).
        /// </summary>
        public virtual int FolderId { get; set; }

        public virtual IList<BaseObjectSubTemplate> BaseObjectSubTemplates { get; set; } = new List<BaseObjectSubTemplate>();

        public virtual IList<BaseObjectSubTemplate> GetAllBaseObjectSubTemplates()
        {
            return (BaseObjectSubTemplates ?? new List<BaseObjectSubTemplate>()).Where(s => s != null).ToList();
        }

        /// <summary>
        /// An unsaved copy (no id) for the same folder, sharing the item type sub templates.
        /// </summary>
        public virtual ProjectSubTemplate GetTransientCopy()
        {
            return new ProjectSubTemplate
            {
                ProjectId = ProjectId,
                FolderId = FolderId,
                BaseObjectSubTemplates = new List<BaseObjectSubTemplate>(GetAllBaseObjectSubTemplates())
            };
        }
    }
}
