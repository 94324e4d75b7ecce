using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using aqua.Dto.Tree;
using aqua.Dto.TreeHistory;
using aqua.Transfer.ProjectConfig;
using aqua.Utils;

namespace aqua.Cache.Folders
{
    /// <summary>
    /// The folder tree of one project, held in memory (server cache, client wizard). Folder 0 is the project root;
    /// top-level folders have parent 0. Sub folders keep the natural order of their names. Changes are applied as
    /// diff commands, which report a hash of the tree before and after so that clients can tell whether their copy
    /// is still in step. All members are thread safe.
    /// </summary>
    public class CachedProjectTree
    {
        private readonly object _lock = new object();
        private readonly Dictionary<int, ProjectFolder> _foldersById = new Dictionary<int, ProjectFolder>();
        private readonly Dictionary<int, List<ProjectFolder>> _childrenByParentId = new Dictionary<int, List<ProjectFolder>>();
        private static readonly NaturalSortComparer<string> _NameComparer = new NaturalSortComparer<string>();

        #region Constructors

        /// <summary>
        /// Builds the tree from the project's folders (as read from the database, naturally sorted).
        /// </summary>
        public CachedProjectTree(int _projectId, IEnumerable<ProjectFolder> _folders)
        {
            ProjectId = _projectId;
            foreach (ProjectFolder folder in _folders ?? Enumerable.Empty<ProjectFolder>())
            {
                AddFolder(folder, false);
            }
        }

        /// <summary>
        /// Builds the tree from its transfer form (see <see cref="ToProjectTreeTransfer"/>).
        /// </summary>
        public CachedProjectTree(int _projectId, ProjectTreeTransfer _transfer)
            : this(_projectId, _transfer?.Folders)
        {
        }

        #endregion

        public int ProjectId { get; private set; }

        /// <summary>
        /// A snapshot of the tree's folders as project tree content.
        /// </summary>
        public static implicit operator ProjectTreeContent(CachedProjectTree _tree)
        {
            if (_tree == null)
            {
                return null;
            }
            lock (_tree._lock)
            {
                return new ProjectTreeContent(_tree.ProjectId, _tree._foldersById.Values.ToList());
            }
        }

        #region Queries

        /// <summary>
        /// The folder; null if the project has no folder with the id.
        /// </summary>
        public ProjectFolder GetFolderById(int _folderId)
        {
            lock (_lock)
            {
                ProjectFolder folder;
                return _foldersById.TryGetValue(_folderId, out folder) ? folder : null;
            }
        }

        /// <summary>
        /// The id of the folder's parent (0 for a top-level folder); null for the root and for unknown folders.
        /// </summary>
        public int? GetParentFolderId(int _folderId)
        {
            lock (_lock)
            {
                ProjectFolder folder;
                return _foldersById.TryGetValue(_folderId, out folder) ? folder.ParentProjectFolderId : (int?)null;
            }
        }

        /// <summary>
        /// The ids of all folders above the folder, from its parent up to (without) the root.
        /// </summary>
        public IList<int> GetParentFolders(int _folderId)
        {
            return GetFoldersPath(_folderId).Select(f => f.Id).Reverse().ToList();
        }

        /// <summary>
        /// The folders from the top level down to the folder's parent (the folder itself not included).
        /// </summary>
        public IList<ProjectFolder> GetFoldersPath(int _folderId)
        {
            lock (_lock)
            {
                var path = new List<ProjectFolder>();
                var seen = new HashSet<int> { _folderId };
                ProjectFolder folder;
                int current = _folderId;
                while (_foldersById.TryGetValue(current, out folder) && folder.ParentProjectFolderId != 0
                       && seen.Add(folder.ParentProjectFolderId)
                       && _foldersById.TryGetValue(folder.ParentProjectFolderId, out folder))
                {
                    path.Insert(0, folder);
                    current = folder.Id;
                }
                return path;
            }
        }

        /// <summary>
        /// The direct sub folders (0: the top-level folders), in natural order of their names.
        /// </summary>
        public IList<ProjectFolder> GetSubFolders(int _folderId)
        {
            lock (_lock)
            {
                List<ProjectFolder> children;
                return _childrenByParentId.TryGetValue(_folderId, out children) ? children.ToList() : new List<ProjectFolder>();
            }
        }

        /// <summary>
        /// The folder itself (if it is a folder of the tree) followed by all folders below it, depth first.
        /// </summary>
        public IList<ProjectFolder> GetSubFoldersDeep(int _folderId)
        {
            lock (_lock)
            {
                var result = new List<ProjectFolder>();
                ProjectFolder folder;
                if (_foldersById.TryGetValue(_folderId, out folder))
                    result.Add(folder);
                CollectSubFolders(_folderId, result, new HashSet<int> { _folderId });
                return result;
            }
        }

        /// <summary>
        /// The tree in the form that travels to clients.
        /// </summary>
        public ProjectTreeTransfer ToProjectTreeTransfer()
        {
            lock (_lock)
            {
                var folders = new List<ProjectFolder>();
                CollectSubFolders(0, folders, new HashSet<int> { 0 });
                return new ProjectTreeTransfer { ProjectId = ProjectId, Folders = folders };
            }
        }

        /// <summary>
        /// A hash of the tree's structure and names (MD5 of "id:parent:name" of all folders in tree order).
        /// </summary>
        public string ComputeHash()
        {
            lock (_lock)
            {
                var folders = new List<ProjectFolder>();
                CollectSubFolders(0, folders, new HashSet<int> { 0 });
                var sb = new StringBuilder();
                foreach (ProjectFolder folder in folders)
                    sb.Append(folder.Id).Append(':').Append(folder.ParentProjectFolderId).Append(':').Append(folder.Name).Append('\n');
                return HashUtil.GetCorrectMD5Hash(sb.ToString());
            }
        }

        #endregion

        #region Changing the tree (used by the diff commands)

        private void CollectSubFolders(int _parentId, List<ProjectFolder> _result, HashSet<int> _visited)
        {
            List<ProjectFolder> children;
            if (!_childrenByParentId.TryGetValue(_parentId, out children))
                return;
            foreach (ProjectFolder child in children)
            {
                if (!_visited.Add(child.Id))
                    continue;
                _result.Add(child);
                CollectSubFolders(child.Id, _result, _visited);
            }
        }

        private void AddFolder(ProjectFolder _folder, bool _sort)
        {
            _foldersById[_folder.Id] = _folder;
            List<ProjectFolder> siblings;
            if (!_childrenByParentId.TryGetValue(_folder.ParentProjectFolderId, out siblings))
                _childrenByParentId[_folder.ParentProjectFolderId] = siblings = new List<ProjectFolder>();
            siblings.Add(_folder);
            if (_sort)
                SortChildren(_folder.ParentProjectFolderId);
        }

        private void RemoveFromParent(ProjectFolder _folder)
        {
            List<ProjectFolder> siblings;
            if (_childrenByParentId.TryGetValue(_folder.ParentProjectFolderId, out siblings))
                siblings.RemoveAll(f => f.Id == _folder.Id);
        }

        private void SortChildren(int _parentId)
        {
            List<ProjectFolder> children;
            if (_childrenByParentId.TryGetValue(_parentId, out children))
            {
                List<ProjectFolder> sorted = children.OrderBy(f => f.Name, _NameComparer).ToList();
                children.Clear();
                children.AddRange(sorted);
            }
        }

        /// <summary>
        /// Runs a change under the tree's lock and reports the hashes around it; a change that does not fit the
        /// tree (returns false) leaves it unchanged and reports failure.
        /// </summary>
        private CachedProjectTreeDiffCommandApplyStatus Apply(Func<bool> _change)
        {
            lock (_lock)
            {
                var status = new CachedProjectTreeDiffCommandApplyStatus { HashBefore = ComputeHash() };
                status.Success = _change();
                status.HashAfter = ComputeHash();
                return status;
            }
        }

        #endregion

        #region Diff commands

        /// <summary>
        /// A change of the tree that is applied to the cached tree and sent to the clients.
        /// </summary>
        [Serializable]
        public abstract class CachedProjectTreeDiffCommand
        {
            public abstract CachedProjectTreeDiffCommandApplyStatus Execute(CachedProjectTree _tree);
        }

        /// <summary>
        /// Tells clients to reload the whole tree; does not change the cached tree.
        /// </summary>
        [Serializable]
        public class CachedProjectTreeDiffFullResyncCommand : CachedProjectTreeDiffCommand
        {
            public override CachedProjectTreeDiffCommandApplyStatus Execute(CachedProjectTree _tree)
            {
                return _tree.Apply(() => true);
            }
        }

        [Serializable]
        public class CachedProjectTreeDiffCreateFolderCommand : CachedProjectTreeDiffCommand
        {
            public CachedProjectTreeDiffCreateFolderCommand(ProjectFolder _folder)
            {
                Folder = _folder;
            }

            public ProjectFolder Folder { get; private set; }

            public override CachedProjectTreeDiffCommandApplyStatus Execute(CachedProjectTree _tree)
            {
                return _tree.Apply(() =>
                {
                    if (_tree._foldersById.ContainsKey(Folder.Id) ||
                        (Folder.ParentProjectFolderId != 0 && !_tree._foldersById.ContainsKey(Folder.ParentProjectFolderId)))
                        return false;
                    _tree.AddFolder(Folder, true);
                    return true;
                });
            }
        }

        [Serializable]
        public class CachedProjectTreeDiffRenameFolderCommand : CachedProjectTreeDiffCommand
        {
            public CachedProjectTreeDiffRenameFolderCommand(int _folderId, string _newName)
            {
                FolderId = _folderId;
                NewName = _newName;
            }

            public int FolderId { get; private set; }

            public string NewName { get; private set; }

            public override CachedProjectTreeDiffCommandApplyStatus Execute(CachedProjectTree _tree)
            {
                return _tree.Apply(() =>
                {
                    ProjectFolder folder;
                    if (!_tree._foldersById.TryGetValue(FolderId, out folder))
                        return false;
                    folder.Name = NewName;
                    _tree.SortChildren(folder.ParentProjectFolderId);
                    return true;
                });
            }
        }

        [Serializable]
        public class CachedProjectTreeDiffMoveFolderCommand : CachedProjectTreeDiffCommand
        {
            public CachedProjectTreeDiffMoveFolderCommand(int _folderId, int _oldParentFolderId, int _newParentFolderId)
            {
                FolderId = _folderId;
                OldParentFolderId = _oldParentFolderId;
                NewParentFolderId = _newParentFolderId;
            }

            public int FolderId { get; private set; }

            public int OldParentFolderId { get; private set; }

            public int NewParentFolderId { get; private set; }

            public override CachedProjectTreeDiffCommandApplyStatus Execute(CachedProjectTree _tree)
            {
                return _tree.Apply(() =>
                {
                    ProjectFolder folder;
                    if (!_tree._foldersById.TryGetValue(FolderId, out folder))
                        return false;
                    if (NewParentFolderId != 0 && !_tree._foldersById.ContainsKey(NewParentFolderId))
                        return false;
                    // a folder cannot move below itself
                    if (NewParentFolderId == FolderId || _tree.GetFoldersPath(NewParentFolderId).Any(f => f.Id == FolderId))
                        return false;
                    folder.ParentProjectFolderId = OldParentFolderId;
                    _tree.RemoveFromParent(folder);
                    folder.ParentProjectFolderId = NewParentFolderId;
                    _tree.AddFolder(folder, true);
                    return true;
                });
            }
        }

        [Serializable]
        public class CachedProjectTreeDiffDeleteFolderSubtreeCommand : CachedProjectTreeDiffCommand
        {
            public CachedProjectTreeDiffDeleteFolderSubtreeCommand(int _folderId)
            {
                FolderId = _folderId;
            }

            public int FolderId { get; private set; }

            public override CachedProjectTreeDiffCommandApplyStatus Execute(CachedProjectTree _tree)
            {
                return _tree.Apply(() =>
                {
                    ProjectFolder folder;
                    if (!_tree._foldersById.TryGetValue(FolderId, out folder))
                        return false;
                    foreach (ProjectFolder removed in _tree.GetSubFoldersDeep(FolderId))
                    {
                        _tree._foldersById.Remove(removed.Id);
                        _tree._childrenByParentId.Remove(removed.Id);
                    }
                    _tree.RemoveFromParent(folder);
                    return true;
                });
            }
        }

        #endregion
    }
}
