using System;
using aqua.Dto.Customization;
using aqua.SubTemplates;
using aqua.Transfer.ProjectConfig;

namespace aqua.Dto.Tree
{
    /// <summary>
    /// A project of a customer. Its folder tree, users and sub-templates are loaded separately;
    /// each has a version number that rises with every change so clients and caches can tell
    /// whether theirs is current.
    /// </summary>
    [Serializable]
    public class Project
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual int CustomerId { get; set; }

        public virtual ProjectType ProjectType { get; set; }

        public virtual ProjectTemplate ProjectTemplate { get; set; }

        public virtual ProjectSubTemplates ProjectSubTemplates { get; set; }

        public virtual int ProjectTreeVersion { get; set; }

        public virtual int ProjectUsersVersion { get; set; }

        public virtual int ProjectSubTemplatesVersion { get; set; }

        /// <summary>
        /// The folder tree, filled when the tree is requested (not stored with the project).
        /// </summary>
        public virtual ProjectTreeTransfer ProjectTreeTransfer { get; set; }

        /// <summary>
        /// The users of the project, filled when requested (not stored with the project).
        /// </summary>
        public virtual ProjectUsers ProjectUsers { get; set; }

        /// <summary>
        /// Marks a change of the folder tree.
        /// </summary>
        public virtual void IncreaseProjectTreeVersion()
        {
            ProjectTreeVersion++;
        }
    }
}
