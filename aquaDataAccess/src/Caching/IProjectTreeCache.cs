/*
 * Declares reads of a project's cached folder tree and the updates that keep it current. The
 * updates are single-folder changes (new, renamed, moved, deleted subtree) and a full resync of
 * one project. Each update carries a customer id.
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
    /// <summary>
    /// Cached folder trees of the projects.
    /// </summary>
    public interface IProjectTreeCache
    {
        /// <summary>
        /// May return null; ServerSideFolderTreeService treats a null tree as no parents and an
        /// empty path.
        /// </summary>
        CachedProjectTree GetCachedProjectTree(int projectId);
        void AcceptNewFolder(int customerId, aqua.Dto.Tree.ProjectFolder folder);
        void AcceptRenamedFolder(int customerId, aqua.Dto.Tree.ProjectFolder folder);
        void AcceptFullResync(int customerId, int projectId);
        /// <summary>
        /// The old parent id is passed separately from the folder.
        /// </summary>
        void AcceptMovedFolder(int customerId, aqua.Dto.Tree.ProjectFolder folder, int previousParentFolderId);
        void AcceptDeletedFolderSubtree(int customerId, aqua.Dto.Tree.ProjectFolder folder);
    }
}
