using aqua.Dto.Tree;
using aqua.Dto.Dashboard;
using aqua.External.ProjectConfig.Common;

namespace aqua.External.Interfaces
{
    public interface IExternalProjectConnector
    {
        /// <summary>
        /// Every member takes the calling user's id along with the project id.
        /// </summary>
        ChartData GetChartData(ChartDefinition _definition, int _projectId, int _folderId, RecursiveOperation _recursive, int _userId);


        /// <summary>
        /// Resolves the external project configuration corresponding to
        /// the supplied project.
        /// </summary>
        /// <param name="_projectId"></param>
        /// <param name="_userId"></param>
        IExternalProjectConfig RetrieveExternalProjectConfig(int _projectId, int _userId);

        /// <summary>
        /// Returns all dictionaries pulled from the external project.
        /// </summary>
        /// <param name="_projectId"></param>
        /// <param name="_userId"></param>
        /// <returns>An object containing all dictionaries.</returns>
        object RetrieveExternalDictionaries(int _projectId, int _userId);

        /// <summary>
        /// Returns all users that can be relevant for the given external project.
        /// </summary>
        /// <param name="_projectId"></param>
        /// <param name="_userId"></param>
        object RetrieveExternalUsers(int _projectId, int _userId);

        /// <summary>
        /// Takes no project or user, so it works on the connector as a whole.
        /// </summary>
        void Maintenance();
    }
}
