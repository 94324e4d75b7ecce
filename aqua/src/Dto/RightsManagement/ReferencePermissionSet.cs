using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// The rules of the current permission scheme: which permissions need which others, which
    /// permission a client needs to log in, and how permissions of older schemes are upgraded.
    /// </summary>
    public class ReferencePermissionSet
    {
        /// <summary>
        /// Version of the permission scheme; roles and licenses record the version their
        /// permissions were written with.
        /// </summary>
        public const string CURRENT_PERMISSION_SCHEME_VERSION = "1.0";

        private static readonly ReferencePermissionSet _Instance = new ReferencePermissionSet();

        public static ReferencePermissionSet Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// For each permission, the permissions it cannot be used without.
        /// </summary>
        private readonly Dictionary<Permission, Permission[]> _Dependencies = new Dictionary<Permission, Permission[]>();

        private ReferencePermissionSet()
        {
            foreach (ObjectType type in UserRightsContainer.ItemTypes)
            {
                Permission view = UserRightsContainer.PermissionByObjectType(type, UserRightsContainer.Operation.View);
                foreach (UserRightsContainer.Operation operation in Enum.GetValues(typeof(UserRightsContainer.Operation)))
                {
                    if (operation != UserRightsContainer.Operation.View)
                    {
                        AddDependency(UserRightsContainer.PermissionByObjectType(type, operation), view);
                    }
                }
                AddDependency(UserRightsContainer.PermissionByObjectType(type, UserRightsContainer.Operation.EditAll),
                    UserRightsContainer.PermissionByObjectType(type, UserRightsContainer.Operation.EditOwn));
                AddDependency(UserRightsContainer.PermissionByObjectType(type, UserRightsContainer.Operation.DeleteAll),
                    UserRightsContainer.PermissionByObjectType(type, UserRightsContainer.Operation.DeleteOwn));
            }
            AddDependency(Permission.RequirementViewDiscussions, Permission.RequirementView);
            AddDependency(Permission.TestCaseViewDiscussions, Permission.TestCaseView);
            AddDependency(Permission.TestCaseEditVariables, Permission.TestCaseEditOwn);
            AddDependency(Permission.TestScenarioViewDiscussions, Permission.TestScenarioView);
            AddDependency(Permission.DefectEditEnclosures, Permission.DefectView);
            AddDependency(Permission.DefectDeleteEnclosures, Permission.DefectEditEnclosures);
            AddDependency(Permission.ExecuteTestCaseManual, Permission.TestCaseView);
            AddDependency(Permission.ExecuteTestCaseAutomated, Permission.TestCaseView);
            AddDependency(Permission.ExecuteTestScenarioManual, Permission.TestScenarioView);
            AddDependency(Permission.ExecuteTestScenarioAutomated, Permission.TestScenarioView);
            AddDependency(Permission.FinalizeTestExecution, Permission.TestCaseView);
            AddDependency(Permission.SetRelevanceTestExecution, Permission.TestCaseView);
            AddDependency(Permission.ManageReportTemplates, Permission.UseReporting);
            AddDependency(Permission.EditAgentServer, Permission.ViewAgentServer);
            AddDependency(Permission.AGSprintCreateEditAll, Permission.AGViewAll);
            AddDependency(Permission.AGSprintDeleteAll, Permission.AGViewAll);
            AddDependency(Permission.AGSprintPlanningAll, Permission.AGViewAll);
            AddDependency(Permission.PPCreateEditDelete, Permission.PPViewContent);
            AddDependency(Permission.DAChartEditPublic, Permission.DAChartPublish);
            AddDependency(Permission.EditPublicUserView, Permission.PublishUserView);
        }

        private void AddDependency(Permission _permission, Permission _requires)
        {
            Permission[] existing;
            _Dependencies[_permission] = _Dependencies.TryGetValue(_permission, out existing)
                ? existing.Concat(new[] { _requires }).Distinct().ToArray()
                : new[] { _requires };
        }

        /// <summary>
        /// The given permissions plus every permission they need, directly or indirectly.
        /// </summary>
        public Permissions EnforcePermissionDependencies(Permissions _permissions)
        {
            HashSet<Permission> result = new HashSet<Permission>(_permissions ?? new Permissions());
            Stack<Permission> toCheck = new Stack<Permission>(result);
            while (toCheck.Count > 0)
            {
                Permission[] required;
                if (_Dependencies.TryGetValue(toCheck.Pop(), out required))
                {
                    foreach (Permission permission in required)
                    {
                        if (result.Add(permission))
                        {
                            toCheck.Push(permission);
                        }
                    }
                }
            }
            return new Permissions(result);
        }

        /// <summary>
        /// The permission a user needs to log in with the client. Unknown clients throw
        /// ArgumentException.
        /// </summary>
        public Permission GetLoginPermissionByClientType(AquaClientType _clientType)
        {
            switch (_clientType)
            {
                case AquaClientType.Desktop:
                    return Permission.LoginDesktop;
                case AquaClientType.Web:
                    return Permission.LoginWeb;
                case AquaClientType.Agent:
                    return Permission.LoginAgent;
                case AquaClientType.SyncConfiguration:
                    return Permission.LoginSync;
                default:
                    throw new ArgumentException("No login permission for client type " + _clientType, nameof(_clientType));
            }
        }

        /// <summary>
        /// Brings permission numbers written with an older scheme version up to the current one
        /// and tells whether the list changed. The current scheme is the first, so permissions of
        /// any version read as they are and nothing changes; a version that is not a version
        /// number throws FormatException.
        /// </summary>
        public static bool UpgradePermissions(IList<int> _permissions, string _permissionSchemeVersion)
        {
            // Validates the version; there are no older schemes whose numbers would need mapping.
            Version.Parse(_permissionSchemeVersion);
            return false;
        }
    }
}
