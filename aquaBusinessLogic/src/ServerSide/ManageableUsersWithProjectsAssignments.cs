using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.Dto;
using aqua.Dto.RightsManagement;
using aqua.Transfer.ProjectConfig;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// The users the caller may manage, with the projects (names and folder trees) in which the
    /// caller may configure users, their project and customer assignments, licence profiles and
    /// the customer's licences (ProjectManager.GetManageableUsersWithProjectAssignments). Lives in
    /// the server assembly because it carries the server's licence types.
    /// </summary>
    [Serializable]
    public class ManageableUsersWithProjectsAssignments
    {
        /// <summary>Names of the projects in which the caller may configure users, by project id.</summary>
        public IDictionary<int, string> ProjectNamesById { get; set; }

        /// <summary>Folder trees of those projects, by project id.</summary>
        public IDictionary<int, ProjectTreeTransfer> ProjectTressById { get; set; }

        public IList<User> ManagedUsers { get; set; }

        public IList<ProjectUserAssignment> ProjectUserAssignments { get; set; }

        /// <summary>Null when the caller may not see all users of the customer.</summary>
        public IList<CustomerUserAssignment> CustomerUserAssignments { get; set; }

        /// <summary>Licence profiles assigned to each managed user, by user id.</summary>
        public IDictionary<int, IList<UserAssignedProfile>> UserAssignedProfiles { get; set; }

        public IList<AquaLicenseInfo> Licenses { get; set; }

        /// <summary>Licensed profile instances by profile code.</summary>
        public IDictionary<string, LicenseProfileInstance> LicenseProfileInstances { get; set; }
    }
}
