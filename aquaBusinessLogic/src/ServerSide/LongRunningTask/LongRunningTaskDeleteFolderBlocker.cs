/*
 * Tracks which project folders are reserved by running long-running tasks so that deleting them
 * can be refused. Tasks register a folder under their GUID with AddFolder and release every folder
 * held by that GUID with RemoveFolder. IsFolderBlocked reports a folder as blocked in two cases:
 * an active copy job touches the folder's subtree, or a registered folder lies in that subtree.
 * Registrations live in one shared in-memory list guarded by _CacheLock. Readers work on a copy of
 * that list, so concurrent adds and removes do not disturb their enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Objects.CopyJob;
using aqua.Dto;
using aqua.Dto.Tree;
using aqua.Exceptions;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Util;
using aqua.Utils.Extensions;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto.Log;
using aqua.DataAccess.NHibernateSupport;
using NHibernate.Criterion;
using aqua.LongRunningTask;
using aqua.CrossProject;
using NHibernate.Linq;
using aqua.Cache.Folders;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    public class LongRunningTaskDeleteFolderBlocker : ILongRunningTaskDeleteFolderBlocker
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(LongRunningTaskDeleteFolderBlocker));

        private readonly object _CacheLock = new object();

        /// <summary>
        /// Each entry pairs a registered folder with the GUID of the task holding it. Duplicates
        /// are allowed, and every read or change goes through _CacheLock.
        /// </summary>
        private List<Tuple<ProjectFolder, String>> _Cache = new List<Tuple<ProjectFolder, string>>(); 

        private LongRunningTaskDeleteFolderBlocker()
        {
        }

        /// <summary>
        /// The constructor is private, so callers reach the shared instance only through Instance,
        /// which the DbSpecificSingleton builds from this factory.
        /// </summary>
        private static DbSpecificSingleton<LongRunningTaskDeleteFolderBlocker> _DbSpecificSingleton = new DbSpecificSingleton<LongRunningTaskDeleteFolderBlocker>(() => new LongRunningTaskDeleteFolderBlocker());

        public static LongRunningTaskDeleteFolderBlocker Instance
        {
            get { return _DbSpecificSingleton.Instance; }
        }

        public bool IsFolderBlocked(ProjectFolder projectFolder, out string longRunningTaskGuid)
        {
            // Callers get an empty GUID whenever false is returned, and also when the block comes
            // from a copy job, because that path has no task GUID.
            longRunningTaskGuid = "";
            // An Id of 0 returns false before any tree lookup or database query.
            if (projectFolder.Id == 0)
            {
                return false;
            }

            var projectCachedTree = ProjectTreeCache.Instance.GetCachedProjectTree(projectFolder.ProjectId);
            // The copy-job check queries the database and runs before the in-memory registrations
            // are consulted.
            if (IsFolderBlockedByCopyJob(projectFolder, projectCachedTree))
            {
                return true;
            }
            
            // The folder counts as blocked when it or any descendant is registered. For example,
            // with folder 7 registered under folder 3, asking about folder 3 returns true with 7's
            // GUID.
            var subfolders = projectCachedTree.GetSubFoldersDeep(projectFolder.Id);
            subfolders.Add(projectFolder);
            
            List<Tuple<ProjectFolder, String>> cacheSnapshot;
            lock (_CacheLock)
            {
                // Copying under the lock lets the LINQ below enumerate without holding the lock
                // while AddFolder or RemoveFolder change _Cache.
                cacheSnapshot = _Cache.ToList();
            }
            var blockedProjectFolders =
                cacheSnapshot.Where(c => 
                c.Item1.ProjectId == projectFolder.ProjectId)
                    .Select(c => c.Item1);

            var blockedFolder = subfolders
                .Where(sf =>
                    blockedProjectFolders.Any(bpf => bpf.Id == sf.Id))
                .FirstOrDefault();
            if (blockedFolder == null)
            {
                return false;
            }

            // The GUID is matched on both Id and ProjectId. If several tasks registered the same
            // folder, the first entry in list order supplies the GUID.
            longRunningTaskGuid = cacheSnapshot
                .Where(c => 
                    (c.Item1.Id == blockedFolder.Id) && (c.Item1.ProjectId == blockedFolder.ProjectId))
                .Select(c => c.Item2)
                .FirstOrDefault();
            return true;
        }

        private bool IsFolderBlockedByCopyJob(ProjectFolder projectFolder, CachedProjectTree cachedTree)
        {
            // Only Active copy jobs whose source or target project is the folder's project are
            // loaded.
            var resultCopyJobs = NHibernateHelper.GetCurrentSession().QueryOver<CopyJob>()
                .Where(cj => cj.Status == CopyJobStatus.Active && (cj.SourceProjectId == projectFolder.ProjectId || cj.TargetProjectId == projectFolder.ProjectId)).List<CopyJob>();

            var folders = cachedTree.GetSubFoldersDeep(projectFolder.Id).ToList();
            folders.Add(projectFolder);
            // Ancestors are compared with each job's source folder only. A job whose target folder
            // is an ancestor does not block.
            var parentsFolders = cachedTree.GetFoldersPath(projectFolder.Id);
            
            foreach (var cp in resultCopyJobs)
            {
                var found = folders.Any(s => (s.ProjectId == cp.SourceProjectId && s.Id == cp.SourceProjectFolderId)
                    || (s.ProjectId == cp.TargetProjectId && s.Id == cp.TargetProjectFolderId));
                if (found)
                {
                    return found;
                }
                found = parentsFolders.Any(s => (s.ProjectId == cp.SourceProjectId && s.Id == cp.SourceProjectFolderId));
                if (found)
                {
                    return found;
                }
            }            
            
            return false;
        }

        public void AddFolder(ProjectFolder projectFolder, String longRunningTaskGuid)
        {
            // Folders with ParentProjectFolderId 0 are never registered, and the call returns
            // without error.
            if (projectFolder.ParentProjectFolderId == 0)
            {
                return;
            }

            lock (_CacheLock)
            {
                // The entry is added before validation. If validation throws, RemoveFolder drops
                // every entry for this GUID, including folders the same task registered earlier,
                // and then rethrows.
                _Cache.Add(new Tuple<ProjectFolder, string>(projectFolder, longRunningTaskGuid));
            }
            try
            {
                ValidateFolderExist(projectFolder);
            }
            catch (Exception)
            {
                RemoveFolder(longRunningTaskGuid);
                throw;
            }
        }

        public void AddFolder(int projectId, int folderId, String longRunningTaskGuid)
        {
            if (folderId == 0)
            {
                return;
            }

            // A folder missing from the cached tree throws ObjectNotFoundException before anything
            // is added to _Cache.
            var folder = ProjectTreeCache.Instance.GetCachedProjectTree(projectId).GetFolderById(folderId);
            if (folder == null)
            {
                throw new ObjectNotFoundException("Folder does not exist.");
            }
            lock (_CacheLock)
            {
                _Cache.Add(new Tuple<ProjectFolder, string>(folder, longRunningTaskGuid));
            }
            try
            {
                // The same cached-tree lookup runs again after the add. A failure here removes all
                // of this GUID's registrations.
                ValidateFolderExist(folder);
            }
            catch (Exception)
            {
                RemoveFolder(longRunningTaskGuid);
                throw;
            }
            
        }

        public void RemoveFolder(string longRunningTaskGuid)
        {
            lock (_CacheLock)
            {
                // The matches are materialized first, so _Cache is not modified while it is being
                // enumerated. A GUID with no entries is a no-op.
                var foldersToRemove = _Cache.Where(c => c.Item2 == longRunningTaskGuid).ToList();
                if (!foldersToRemove.IsNullOrEmpty())
                {
                    foreach (var f in foldersToRemove)
                    {
                        _Cache.Remove(f);
                    }
                }
            }
        }

        private void ValidateFolderExist(ProjectFolder projectFolder)
        {
            // Existence is judged by the cached project tree, not by a database read.
            if (ProjectTreeCache.Instance.GetCachedProjectTree(projectFolder.ProjectId).GetFolderById(projectFolder.Id) == null)
            {
                throw new ObjectNotFoundException("Folder does not exist.");
            }
        }
       
    }
}
