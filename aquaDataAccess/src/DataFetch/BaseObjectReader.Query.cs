using System.Collections.Generic;
using System.Linq;
using aqua.DataFetch;
using aqua.Dto;
using aqua.Dto.Tree;
using NHibernate;
using NHibernate.Linq;

namespace aqua.DataAccess.DataFetch
{
    public partial class BaseObjectReader
    {
        /// <summary>
        /// The items of the given types in the requested project and folder that are not in the
        /// recycle bin (and not archived unless the request includes archived items). Folder 0
        /// means the whole project; a recursive request takes the folder with all its subfolders
        /// (from FolderParentView, as the project folder queries do).
        /// </summary>
        private IQueryable<aquaBaseObject> CreateQuery(ISession session, BaseObjectDataFetchRequest request, IList<ObjectType> objectTypes)
        {
            int projectId = request.ProjectId;
            int folderId = request.FolderId;
            var types = objectTypes.ToList();

            IQueryable<aquaBaseObject> query = session.Query<aquaBaseObject>()
                .Where(x => x.ProjectId == projectId && !x.InRecycleBin && types.Contains(x.ObjectType));

            if (!request.IncludeArchived)
            {
                query = query.Where(x => !x.Archived);
            }

            if (!request.Recursive)
            {
                query = query.Where(x => x.ProjectFolderId == folderId);
            }
            else if (folderId != 0)
            {
                var subFolderIds = session.Query<FolderParentView>()
                    .Where(v => v.ParentFolderId == folderId)
                    .Select(v => v.FolderId);
                query = query.Where(x => x.ProjectFolderId == folderId || subFolderIds.Contains(x.ProjectFolderId));
            }
            return query;
        }
    }
}
