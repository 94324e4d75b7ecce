using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.RightsManagement;
using aqua.Dto.Tree;

namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's ProjectManager (exposed at "ProjectManager.soap"); the client calls it through
    /// Activator.GetObject. Holds the methods that the callers use.
    /// </summary>
    public interface IProjectManager
    {
        Project GetProjectWithContainersById(int _projectId, ProjectContainers _toGet);

        IDictionary<int, IList<Sprint>> GetSprintsForMultipleProjects(IList<int> _projectIds, bool _includeDeleted);

        /// <summary>
        /// Obtains the projects visible by the user.
        /// </summary>
        /// <param name="_knownProjects">Projects that the user already built in the project tree</param>
        /// <param name="_visibleProjects">Projects the user has permissions to access</param>
        /// <param name="_visibleUsers">Users connected to the licensed projects</param>
        /// <param name="_userRights">Detailed user rights</param>
        void GetVisibleProjectsAndUsersByUser(IList<Project> _knownProjects, out IList<Project> _visibleProjects, out IList<User> _visibleUsers, out UserRightsInCustomer _userRights);
    }
}
