/*
 * Resolves report items for imports, picking the project template by both project and folder.
 */
using aqua.DataAccess.Caching;
using aqua.Dto.Customization;

namespace aqua.BusinessLogic.Reports
{
    public class ServerImportItemResolver : ServerReportItemResolver
    {
        public ServerImportItemResolver(int _projectId, int _folderId, string _cultureName)
            : base(_projectId, _cultureName)
        {
            // The project id is kept here as well, since the template lookup needs both ids.
            _ProjectId = _projectId;
            _FolderId = _folderId;
        }

        #region IReportItemResolver implementation

        public override ProjectTemplate GetProjectTemplate()
        {
            return ProjectCache.Instance.GetProjectTemplateByProjectFolder(_ProjectId, _FolderId);
        }
        #endregion

        #region Private properties
        int _FolderId;
        int _ProjectId;
        #endregion
    }
}
