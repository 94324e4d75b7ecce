using System.Collections.Generic;
using aqua.Utils.Touples;

namespace aqua.DataAccess.DataFetch
{
    /// <summary>
    /// The part of a project (whole project, one folder, or a folder with its subfolders) that a
    /// data fetch reads.
    /// </summary>
    public interface IDataFetchProjectInfo
    {
        /// <summary>The project searched.</summary>
        int ProjectId { get; }

        /// <summary>
        /// An HQL condition on the project and folders of the item named _baseObjectName; its
        /// parameter values are added to the list under names that start with _projectParamPrefix.
        /// </summary>
        string GenerateProjectFolderWhereClauseEntry(IList<Pair<string, object>> _additionalFilterParameterValues, string _baseObjectName, string _projectParamPrefix);
    }
}
