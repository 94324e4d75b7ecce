/*
 * Holds a project id with its flat folder list and walks that list breadth-first to collect every
 * folder below a given one. Parents are linked through ParentProjectFolderId.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.Tree;

namespace aqua.Dto.TreeHistory
{
    [Serializable]
    public class ProjectTreeContent
    {
        /// <summary>The folders of a project, e.g. as cached.</summary>
        public ProjectTreeContent() { }

        public ProjectTreeContent(int _projectId, IList<ProjectFolder> _projectFolders)
        {
            ProjectId = _projectId;
            // A null list becomes an empty one, so GetSubFoldersDeep can enumerate it without a
            // null check.
            ProjectFolders = _projectFolders ?? new List<ProjectFolder>();
        }

        public virtual int ProjectId { get; set; }
        public virtual IList<ProjectFolder> ProjectFolders { get; set; } = new List<ProjectFolder>();

        /// <summary>All folders below the folder, at any depth (not the folder itself).</summary>
        public virtual IList<ProjectFolder> GetSubFoldersDeep(int _folderId)
        {
            var result = new List<ProjectFolder>();
            var pending = new Queue<int>();
            // The start folder is marked seen, so a cycle in the parent links cannot add it or
            // loop forever.
            var seen = new HashSet<int> { _folderId };
            pending.Enqueue(_folderId);
            while (pending.Count > 0)
            {
                int parentId = pending.Dequeue();
                foreach (var folder in ProjectFolders)
                {
                    // Every pass scans the whole list. For example, with folders 2 and 3 under 1
                    // and folder 4 under 2, the call for folder 1 yields 2, 3, 4.
                    if (folder.ParentProjectFolderId == parentId && seen.Add(folder.Id))
                    {
                        result.Add(folder);
                        pending.Enqueue(folder.Id);
                    }
                }
            }
            return result;
        }
    }
}
