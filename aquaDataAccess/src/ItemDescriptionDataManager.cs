/*
 * Queries and deletes ItemDescription rows of ItemType Folder within a project through the current
 * NHibernate session. A row with a ProjectFolderId describes that folder, while the row whose
 * ProjectFolderId is null is read as the project's own description. Deletion starts from a
 * ProjectFolder: it finds the folder's rows with GetFolderDescription and passes them to
 * DeleteProjectFolderItemDescriptions, which removes them in the session without flushing.
 */
using System.Collections.Generic;
using aqua.Dto.ItemDescription;
using aqua.Dto.Tree;
using log4net;
using NHibernate;
using NHibernate.Criterion;
using System.Linq;

namespace aqua.DataAccess
{
    public class ItemDescriptionDataManager
    {
        private static ILog _Log = LogManager.GetLogger(typeof (ItemDescriptionDataManager));

        public static IList<ItemDescription> GetFolderDescriptionsInProject(int _projectId)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof (ItemDescription))
                .Add(Restrictions.Eq("ItemType", ItemDescriptionItemType.Folder))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .List<ItemDescription>();
        }
        
        /// <summary>
        /// Projects only the ProjectFolderId column, and IsNotNull keeps the project-level row out,
        /// so no null reaches List&lt;int&gt;. A folder with several description rows appears once
        /// per row.
        /// </summary>
        public static IList<int> GetFoldersWithDescriptionsInProject(int _projectId)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ItemDescription))
                .Add(Restrictions.Eq("ItemType", ItemDescriptionItemType.Folder))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .Add(Restrictions.IsNotNull("ProjectFolderId"))
                .SetProjection(Projections.Property("ProjectFolderId"))
                .List<int>();
        }

        public static IList<ItemDescription> GetFolderDescription(int? _projectId, int? _folderId)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof (ItemDescription))
                .Add(Restrictions.Eq("ItemType", ItemDescriptionItemType.Folder))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .Add(Restrictions.Eq("ProjectFolderId", _folderId))
                .List<ItemDescription>();
        }

        public static ItemDescription GetProjectDescriptionInProject(int _projectId)
        {
            // UniqueResult returns null when no project-level row exists and throws if more than
            // one matches.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof (ItemDescription))
                .Add(Restrictions.Eq("ItemType", ItemDescriptionItemType.Folder))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .Add(Restrictions.IsNull("ProjectFolderId"))
                .UniqueResult<ItemDescription>();
        }
        
        public static void SaveItemDescription(ItemDescription _itemDescription)
        {
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(_itemDescription);
        }
        
        public static void DeleteProjectFolderItemDescription(ProjectFolder folder)
        {
            // A null folder, or a folder with no description rows, ends the call without touching
            // the session.
            if (folder is null)
                return;
            var itemDescriptions = GetFolderDescription(folder.ProjectId, folder.Id);
            if (itemDescriptions is null || itemDescriptions.Count() == 0)
                return;
            DeleteProjectFolderItemDescriptions(itemDescriptions);
        }
        
        public static void DeleteProjectFolderItemDescriptions(IEnumerable<ItemDescription> _descriptions)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // Each description is deleted on its own, so an empty sequence does nothing.
            foreach (ItemDescription description in _descriptions)
            {
                session.Delete(description);  
            }
        }
    }
}
