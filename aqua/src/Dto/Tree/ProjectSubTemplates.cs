using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Transfer.ProjectConfig;

namespace aqua.Dto.Tree
{
    /// <summary>
    /// The sub-templates of the folders of a project; at most one per folder.
    /// </summary>
    [Serializable]
    public class ProjectSubTemplates
    {
        public ProjectSubTemplates()
        {
        }

        public ProjectSubTemplates(List<ProjectSubTemplate> _subTemplates)
        {
            SubTemplates = _subTemplates ?? new List<ProjectSubTemplate>();
        }

        public virtual List<ProjectSubTemplate> SubTemplates { get; set; } = new List<ProjectSubTemplate>();

        /// <summary>
        /// Checks the set before it is saved: no missing sub-template and no folder with two of
        /// them. Throws ArgumentException otherwise.
        /// </summary>
        public virtual void SanityCheck()
        {
            if (SubTemplates == null)
            {
                throw new ArgumentException("The list of sub-templates is missing.");
            }
            if (SubTemplates.Any(st => st == null))
            {
                throw new ArgumentException("The list of sub-templates contains an empty entry.");
            }
            int duplicateFolder = SubTemplates.GroupBy(st => st.FolderId).Where(g => g.Count() > 1).Select(g => g.Key).DefaultIfEmpty(-1).First();
            if (duplicateFolder != -1)
            {
                throw new ArgumentException("Folder " + duplicateFolder + " has more than one sub-template.");
            }
        }
    }
}
