/*
 * Keeps one in-memory CachedProjectTree per project id, loaded from the database on first use, and
 * keeps it in step with folder changes. Each Accept method validates the ids, flushes the current
 * NHibernate session so a reload sees the pending change, and applies a diff command to the cached
 * tree. It then registers a SignalR change event for the call context and raises the project's
 * tree version. When a diff cannot be applied, the tree is discarded and reloaded, and a full
 * resync is sent instead. Loads for one project are serialized by a per-project lock, while reads
 * of an already cached tree take no lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using aqua.DataAccess;
using aqua.Cache.Folders;
using NHibernate;
using log4net;
using aqua.DataAccess.SignalR;

using Project = aqua.Dto.Tree.Project;
using aqua.DataAccess.Util;

namespace aqua.DataAccess.Caching 
{
    public class ProjectTreeCache : IProjectTreeCache
    {

        private static ILog _Log = LogManager.GetLogger(typeof(ProjectTreeCache));

        /// <summary>
        /// Callers reach the cache through Instance, which returns the ProjectTreeCache held by
        /// DbSpecificSingleton and built by this lambda.
        /// </summary>
        private static DbSpecificSingleton<ProjectTreeCache> _DbSpecificSingleton = new DbSpecificSingleton<ProjectTreeCache>(
            () => new ProjectTreeCache()
        );

        public static ProjectTreeCache Instance
        {
            get { return _DbSpecificSingleton.Instance; }
        }

        ////////////////////////////////////// ProjectTreeCache implementation

        private ConcurrentDictionary<int, CachedProjectTree> _Trees =
            new ConcurrentDictionary<int, CachedProjectTree>();
        /// <summary>
        /// Holds one lock per project id, used only in write mode as a mutex around loading;
        /// entries are added on first load and never removed.
        /// </summary>
        private ConcurrentDictionary<int, ReaderWriterLockSlim> _ReloadLocks =
            new ConcurrentDictionary<int, ReaderWriterLockSlim>();

        /// <summary>
        /// Returns the cached tree without locking when one is present. Otherwise the load is
        /// serialized per project, and a caller that waited for the lock reloads anyway, so
        /// concurrent misses each read the database in turn and the last one stored wins.
        /// </summary>
        public CachedProjectTree GetCachedProjectTree(int projectId)
        {
            CachedProjectTree tree;
            if (_Trees.TryGetValue(projectId, out tree))
            {
                return tree;
            }
            _Log.DebugFormat("GetCachedProjectTree: tree not found, going to load it. Project:{0}.", projectId);
            ReaderWriterLockSlim reloadLock = GetOrCreateReloadLock(projectId);
            try
            {
                _Log.DebugFormat("GetCachedProjectTree: loading tree, waiting for reload lock. Project:{0}.", projectId);
                // permit single writer
                if (!reloadLock.TryEnterWriteLock(30 * 1000/* 30 seconds */))
                {
                    // After 30 seconds without the lock, the call fails with a plain Exception,
                    // and the finally block then skips the release because the lock is not held.
                    throw new Exception(String.Format(
                        "GetCachedProjectTree: Timeout occurred while waiting for reload lock of cached project tree (projectdId:{0})",
                        projectId));
                }
                _Log.DebugFormat("GetCachedProjectTree: loading tree, reload lock acquired, start loading from DB. Project:{0}.", projectId);
                // waited for lock - another caller may have already initialized one
                if (_Trees.TryGetValue(projectId, out tree))
                {
                    _Log.DebugFormat("GetCachedProjectTree: tree found (will be overwritten). Project:{0}.", projectId);
                }
                // Folders come back naturally sorted, and the indexer assignment replaces any tree
                // stored meanwhile instead of failing on a duplicate key.
                IList<aqua.Dto.Tree.ProjectFolder> projectFolders = ProjectDataManager.GetProjectFoldersByProjectIdNaturalSorted(projectId);
                tree = new CachedProjectTree(projectId, projectFolders);
                _Trees[projectId] = tree;
                _Log.DebugFormat("GetCachedProjectTree: reloaded, leaving reload lock. Project:{0}.", projectId);
                return tree;
            } 
            finally
            {
                // The release is guarded because the timeout path reaches here without owning the
                // lock, and ExitWriteLock throws in that case.
                if (reloadLock.IsWriteLockHeld)
                {
                    reloadLock.ExitWriteLock();
                }
            }
        }

        public void AcceptNewFolder(int customerId, aqua.Dto.Tree.ProjectFolder folder)
        {
            if (customerId == 0 || folder.ProjectId == 0)
            {
                throw new ArgumentException(string.Format("Invalid project or customer: {0}, {1}",
                    folder.ProjectId, customerId
                ));
            }
            // Flushing first writes the new folder to the database, so a tree loaded by the next
            // call already reflects the session state.
            NHibernateHelper.GetCurrentSession().Flush();
            CachedProjectTree tree = GetCachedProjectTree(folder.ProjectId);
            if (tree == null) {
                throw new Exception("CachedProjectTree nof found for project: " + folder.ProjectId);
            }
            var diffCommand = new CachedProjectTree.CachedProjectTreeDiffCreateFolderCommand(folder);
            ExecuteProjectTreeDiffCommand(customerId, folder.ProjectId, tree, diffCommand);
            Project project = NHibernateHelper.GetCurrentSession().Get<Project>(folder.ProjectId);
            // Each Accept method ends by raising the tree version on the Project entity tracked by
            // the current session.
            project.IncreaseProjectTreeVersion();
        }

        /// <summary>
        /// Unlike move and delete, rename does not invalidate the project's subtemplates tree.
        /// </summary>
        public void AcceptRenamedFolder(int customerId, aqua.Dto.Tree.ProjectFolder folder) 
        {
            if (customerId == 0 || folder.ProjectId == 0)
            {
                throw new ArgumentException(string.Format("Invalid project or customer: {0}, {1}",
                    folder.ProjectId, customerId
                ));
            }
            NHibernateHelper.GetCurrentSession().Flush();
            CachedProjectTree tree = GetCachedProjectTree(folder.ProjectId);
            if (tree == null) {
                throw new Exception("CachedProjectTree nof found for project: " + folder.ProjectId);
            }
            var diffCommand = new CachedProjectTree.CachedProjectTreeDiffRenameFolderCommand(folder.Id, folder.Name);
            ExecuteProjectTreeDiffCommand(customerId, folder.ProjectId, tree, diffCommand);
            Project project = NHibernateHelper.GetCurrentSession().Get<Project>(folder.ProjectId);
            project.IncreaseProjectTreeVersion();
        }

        public void AcceptFullResync(int customerId, int projectId) 
        {
            _Log.InfoFormat("AcceptFullResync: Customer:{0}, Folder:{1}.", customerId, projectId);
            // Zero ids are rejected before the session is flushed so that the reload below reads
            // the flushed state.
            if (customerId == 0 || projectId == 0)
            {
                throw new ArgumentException(string.Format("Invalid project or customer: {0}, {1}",
                    projectId, customerId
                ));
            }
            NHibernateHelper.GetCurrentSession().Flush();
            // To avoid sending every change to all clients until a subsequent 
            // operation accesses the invalidated tree, we immediately reload the tree
            CachedProjectTree tree = GetCachedProjectTree(projectId);
            if (tree == null) {
                throw new Exception("CachedProjectTree nof found for project: " + projectId);
            }
            // The tree obtained above is dropped and loaded again, so even a tree cached before
            // the flush is replaced by one read after it; the null hashes carry no before or after
            // state.
            _Trees.TryRemove(projectId, out tree);
            tree = GetCachedProjectTree(projectId);
            var appliedCachedProjectTreeDiffCommand = new AppliedCachedProjectTreeDiffCommand();
            appliedCachedProjectTreeDiffCommand.Command = new CachedProjectTree.CachedProjectTreeDiffFullResyncCommand();
            appliedCachedProjectTreeDiffCommand.HashBefore = null;
            appliedCachedProjectTreeDiffCommand.HashAfter = null;
            SignalRCachedContentChangedManager.GetInstanceInCallContext().RegisterEvent(new aqua.SignalR.BackEnd.CachedContentChangedFolderTreeSignalREvent(
                customerId,
                projectId,
                appliedCachedProjectTreeDiffCommand
            ));

            // The subtemplates tree uses the projecttree. Make the subtemplatetree valid again.
            ProjectCache.Instance.InvalidateProjectSubTemplatesTree(projectId);
            Project project = NHibernateHelper.GetCurrentSession().Get<Project>(projectId);
            project.IncreaseProjectTreeVersion();
        }

        public void AcceptMovedFolder(int customerId, aqua.Dto.Tree.ProjectFolder folder, int previousParentFolderId) 
        {
            if (customerId == 0 || folder.ProjectId == 0)
            {
                throw new ArgumentException(string.Format("Invalid project or customer: {0}, {1}",
                    folder.ProjectId, customerId
                ));
            }
            NHibernateHelper.GetCurrentSession().Flush();
            CachedProjectTree tree = GetCachedProjectTree(folder.ProjectId);
            if (tree == null) {
                throw new Exception("CachedProjectTree nof found for project: " + folder.ProjectId);
            }
            // The move is described by folder id plus the previous and new parent ids, where the
            // new parent comes from folder.ParentProjectFolderId.
            var diffCommand = new CachedProjectTree.CachedProjectTreeDiffMoveFolderCommand(
                folder.Id, previousParentFolderId, folder.ParentProjectFolderId);
            ExecuteProjectTreeDiffCommand(customerId, folder.ProjectId, tree, diffCommand);
            // The subtemplates tree uses the projecttree. Make the subtemplatetree valid again.
            ProjectCache.Instance.InvalidateProjectSubTemplatesTree(folder.ProjectId);
            Project project = NHibernateHelper.GetCurrentSession().Get<Project>(folder.ProjectId);
            project.IncreaseProjectTreeVersion();
        }

        public void AcceptDeletedFolderSubtree(int customerId, aqua.Dto.Tree.ProjectFolder folder) 
        {
            if (customerId == 0 || folder.ProjectId == 0)
            {
                throw new ArgumentException(string.Format("Invalid project or customer: {0}, {1}",
                    folder.ProjectId, customerId
                ));
            }
            NHibernateHelper.GetCurrentSession().Flush();
            CachedProjectTree tree = GetCachedProjectTree(folder.ProjectId);
            if (tree == null) {
                throw new Exception("CachedProjectTree nof found for project: " + folder.ProjectId);
            }
            var diffCommand = new CachedProjectTree.CachedProjectTreeDiffDeleteFolderSubtreeCommand(folder.Id);
            ExecuteProjectTreeDiffCommand(customerId, folder.ProjectId, tree, diffCommand);
            // The subtemplates tree uses the projecttree. Make the subtemplatetree valid again.
            ProjectCache.Instance.InvalidateProjectSubTemplatesTree(folder.ProjectId);
            Project project = NHibernateHelper.GetCurrentSession().Get<Project>(folder.ProjectId);
            project.IncreaseProjectTreeVersion();
        }

        ////////////////////////////////////// ProjectTreeCache private

        private void ExecuteProjectTreeDiffCommand(
            int customerId, int projectId,
            CachedProjectTree cachedTree, 
            CachedProjectTree.CachedProjectTreeDiffCommand diffCommand
        ) 
        {
            // Execute applies the change to the shared cached tree and reports success along with
            // hashes before and after. On success, the diff and both hashes are sent; on failure,
            // the tree is removed and reloaded from the database, and clients get a full resync
            // command with null hashes instead.
            CachedProjectTreeDiffCommandApplyStatus status = diffCommand.Execute(cachedTree);
            var appliedCachedProjectTreeDiffCommand = new AppliedCachedProjectTreeDiffCommand();
            if (status.Success == false) {
                // send full resync if the diff command could not be applied
                _Trees.TryRemove(projectId, out cachedTree);
                cachedTree = GetCachedProjectTree(projectId);
                appliedCachedProjectTreeDiffCommand.Command = new CachedProjectTree.CachedProjectTreeDiffFullResyncCommand();
                appliedCachedProjectTreeDiffCommand.HashBefore = null;
                appliedCachedProjectTreeDiffCommand.HashAfter = null;
            } else {
                appliedCachedProjectTreeDiffCommand.HashBefore = status.HashBefore;
                appliedCachedProjectTreeDiffCommand.HashAfter = status.HashAfter;
                appliedCachedProjectTreeDiffCommand.Command = diffCommand;
            }
            // The event is registered with the manager of the current call context rather than
            // sent from here.
            SignalRCachedContentChangedManager.GetInstanceInCallContext().RegisterEvent(new aqua.SignalR.BackEnd.CachedContentChangedFolderTreeSignalREvent(
                customerId,
                projectId,
                appliedCachedProjectTreeDiffCommand
            ));
        }

        private ReaderWriterLockSlim GetOrCreateReloadLock(int projectId) 
        {
            // GetOrAdd keeps a single lock per project even when two threads race; the factory may
            // run twice, but only one lock is stored and returned to both.
            return _ReloadLocks.GetOrAdd(projectId, (pId) => new ReaderWriterLockSlim());
        }
    }
}
