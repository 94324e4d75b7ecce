using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.Dto;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// One user as the user administration manages it: the user, the projects the caller may
    /// configure users in, the user's customer role and project assignments in those projects,
    /// the user's licence profiles and the customer's licences with their usage
    /// (ServerProjectManager.GetManageableUserWithProjectAssignments). Lives in the server
    /// assembly because it carries the server's licence types.
    /// </summary>
    [Serializable]
    public class ManageableUserWithProjectsAssignments
    {
        public User User { get; set; }

        /// <summary>Ids of the projects in which the caller may configure users.</summary>
        public IList<int> ManageableProjects { get; set; }

        public Role CustomerRole { get; set; }

        public IList<ProjectUserAssignment> ProjectUserAssignments { get; set; }

        public IList<UserAssignedProfile> UserAssignedProfiles { get; set; }

        public IList<AquaLicenseInfo> Licenses { get; set; }

        /// <summary>Licensed profile instances by profile code.</summary>
        public IDictionary<string, LicenseProfileInstance> LicenseProfileInstances { get; set; }

        /// <summary>Number of users assigned per profile code.</summary>
        public IDictionary<string, int> LicenseProfilesUsageInfo { get; set; }
    }
}
