/*
 * Holds, for one project folder, the counts of defects, requirements, test cases, test scenarios
 * and scripts, plus the Recursive flag.
 */
using System;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class ProjectFolderCounts
    {
        public ProjectFolderCounts() { }

        /// <summary>
        /// Copies each argument into the property of the same name. The five long counts are
        /// positional and share one type, so they must be passed in exactly this order.
        /// </summary>
        public ProjectFolderCounts(int _projectId, int _projectFolderId, bool _recursive, long _defectsCount, long _requirementsCount, long _testCasesCount, long _testScenariosCount, long _scriptsCount)
        {
            ProjectId = _projectId;
            ProjectFolderId = _projectFolderId;
            Recursive = _recursive;
            DefectsCount = _defectsCount;
            RequirementsCount = _requirementsCount;
            TestCasesCount = _testCasesCount;
            TestScenariosCount = _testScenariosCount;
            ScriptsCount = _scriptsCount;
        }

        public virtual int ProjectId { get; set; }
        public virtual int ProjectFolderId { get; set; }
        public virtual bool Recursive { get; set; }
        /// <summary>-1 if the user may not view items of this type.</summary>
        public virtual long DefectsCount { get; set; }
        public virtual long RequirementsCount { get; set; }
        public virtual long TestCasesCount { get; set; }
        public virtual long TestScenariosCount { get; set; }
        public virtual long ScriptsCount { get; set; }
    }
}
