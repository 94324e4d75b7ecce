using System;
using System.Linq;
using aqua.Dto.Interfaces;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// A set of permissions that is assigned to users in a customer or in project folders.
    /// </summary>
    [Serializable]
    public class Role
    {
        /// <summary>
        /// Stands for "no role" in the assignment dialogs: assigning it removes the assignment.
        /// It is never stored.
        /// </summary>
        public static readonly Role NotAssignedRole = new Role { Id = -1, Name = "Not assigned" };

        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// The customer that defined the role; null for the roles every customer has.
        /// </summary>
        public virtual int? CustomerId { get; set; }

        public virtual bool IsDefault { get; set; }

        public virtual bool AvailableInProject { get; set; }

        public virtual bool AvailableInCustomer { get; set; }

        public virtual Permissions Permissions { get; set; } = new Permissions();

        /// <summary>
        /// <see cref="Permissions"/> in its stored form (<see cref="Permissions.ToString"/>/<see cref="Permissions.Parse"/>).
        /// </summary>
        public virtual string PermissionsString { get { return Permissions?.ToString(); } set { Permissions = Permissions.Parse(value); } }

        /// <summary>
        /// Version of the permission scheme the permissions were written with.
        /// </summary>
        public virtual string PermVersion { get; set; } = ReferencePermissionSet.CURRENT_PERMISSION_SCHEME_VERSION;

        /// <summary>
        /// True for the built-in roles (the customer roles of <see cref="CustomerRoleId"/> and
        /// <see cref="NotAssignedRole"/>), which are not edited or saved like other roles.
        /// </summary>
        public static bool IsHardCodedRole(Role _role)
        {
            return _role != null && (_role.Id == NotAssignedRole.Id || Enum.IsDefined(typeof(CustomerRoleId), _role.Id));
        }

        /// <summary>
        /// Upgrades the permissions to the current permission scheme if they were written with an
        /// older one. True if the role changed and must be saved.
        /// </summary>
        public virtual bool AutoUpgrade()
        {
            string version = string.IsNullOrEmpty(PermVersion) ? "0.0" : PermVersion;
            if (Version.Parse(version) >= Version.Parse(ReferencePermissionSet.CURRENT_PERMISSION_SCHEME_VERSION))
            {
                return false;
            }
            var permissions = (Permissions ?? new Permissions()).Select(p => (int)p).ToList();
            if (ReferencePermissionSet.UpgradePermissions(permissions, version))
            {
                Permissions = new Permissions(permissions.Distinct().Select(p => (Permission)p));
            }
            PermVersion = ReferencePermissionSet.CURRENT_PERMISSION_SCHEME_VERSION;
            return true;
        }

        /// <summary>
        /// The permissions as "Name(number)" entries separated by ", ", for logs.
        /// </summary>
        public virtual string GetPermissionsString()
        {
            return Permissions == null ? string.Empty : string.Join(", ", Permissions.Select(p => string.Format("{0}({1})", p, (int)p)));
        }
    }
}
