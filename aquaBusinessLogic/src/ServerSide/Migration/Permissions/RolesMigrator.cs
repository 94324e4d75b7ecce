/*
 * Upgrades every stored Role to the current permission scheme inside one read-write session. All
 * roles are loaded, each is asked to upgrade itself, changed roles are saved, and a single Commit
 * at the end persists them together. A failure on any role is logged with its id, permission
 * string and version, then rethrown, so the loop stops before Commit.
 */
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.RightsManagement;
using log4net;
using System;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide.Migration.Permissions
{
    public class RolesMigrator : IRolesMigrator
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(RolesMigrator));

        public void MigrateRolesInOwnTransactions()
        {
            using (var session = new ReadWriteSessionScope())
            {
                var allRoles = session.Session.Query<Role>().ToList();
                if (allRoles.Count == 0)
                    return;

                _Log.DebugFormat("Starting upgrade of roles. {0} roles to be check. Current version: {1}", allRoles.Count, ReferencePermissionSet.CURRENT_PERMISSION_SCHEME_VERSION);

                int roleUpgradedCounter = 0;
                foreach (var role in allRoles)
                {
                    try
                    {
                        // AutoUpgrade returns true only when it changed the role; unchanged roles
                        // are neither saved nor counted.
                        if (role.AutoUpgrade())
                        {
                            session.Session.Save(role);
                            roleUpgradedCounter++;
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.ErrorFormat("Could not migrate role.Id:{0}: {1}, role.PermVersion: {2}", role.Id, role.GetPermissionsString(), role.PermVersion);
                        throw ex;
                    }
                }
                _Log.DebugFormat("Upgrade of roles finished. {0} roles upgraded.", roleUpgradedCounter);
                session.Commit();
            }

        }
    }

}
