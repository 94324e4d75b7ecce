/*
 * Copies item descriptions from a source project to a target project. There are two copies: the
 * single project-level description, and the per-folder descriptions, whose folder ids are
 * translated through a caller-supplied map from source to target folder id. Both methods call for
 * the current NHibernate session first, then read and save through ItemDescriptionDataManager. The
 * folder copy therefore needs the target folders created and the map filled before it runs.
 */
namespace aqua.BusinessLogic.ServerSide;

using System.Collections.Generic;
using log4net;

using aqua.Dto.ItemDescription;
using aqua.DataAccess;

internal static class ServerItemDescriptionManager
{
    private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerItemDescriptionManager));

    public static void CopyProjectDescriptionFromProject(int _targetProjectId, int _sourceProjectId)
    {
        // The returned session is not used; the call only happens before any data access.
        NHibernateHelper.GetCurrentSession();
        var projectDescription = ItemDescriptionDataManager.GetProjectDescriptionInProject(_sourceProjectId);
        // A source project without a description copies nothing and raises no error.
        if (projectDescription == null)
        {
            return;
        }
        var projectDescriptionCopy = projectDescription.GetTransientCopy();
        projectDescriptionCopy.ProjectId = _targetProjectId;
        ItemDescriptionDataManager.SaveItemDescription(projectDescriptionCopy);
    }

    public static void CopyProjectFolderDescriptionsFromProject(int _targetProjectId, int _sourceProjectId, IDictionary<int, int> _folderMapping)
    {
        NHibernateHelper.GetCurrentSession();

        var projectFolderDescriptions = ItemDescriptionDataManager.GetFolderDescriptionsInProject(_sourceProjectId);
        // A null or empty result ends the method before the mapping is read.
        if(projectFolderDescriptions == null || projectFolderDescriptions.Count == 0)
        {
            return;
        }
        foreach(var projectDescription in projectFolderDescriptions)
        {
            ItemDescription projectDescriptionCopy;
            int folderId;

            // Descriptions with no folder id are not copied.
            if (!projectDescription.ProjectFolderId.HasValue)
            {
                continue;
            }
            projectDescriptionCopy = projectDescription.GetTransientCopy();

            // Folders missing from the map are skipped silently, e.g. with map {10→52} and
            // descriptions for folders 10 and 11, one copy is saved, for folder 52.
            if (_folderMapping.ContainsKey(projectDescription.ProjectFolderId.Value))
            {
                folderId = _folderMapping[(int)projectDescription.ProjectFolderId];
                projectDescriptionCopy.ProjectId = _targetProjectId;
                projectDescriptionCopy.ProjectFolderId = folderId;
                ItemDescriptionDataManager.SaveItemDescription(projectDescriptionCopy);
            }
        }

    }

}
