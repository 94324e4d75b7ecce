/*
 * Bundles what the client needs after logging in: who the user is, which permissions were granted,
 * which requested license profiles could not be assigned, and the server's clock and name
 * dictionaries.
 */
using System;
using aqua.Dto;
using System.Collections.Generic;
using aqua.Dto.Customization;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// What the client gets back from a successful login.
    /// </summary>
    [Serializable]
    public class LoginResult
    {
        public virtual DateTime LoginTimeServer { get; set; }

        /// <summary>
        /// Stays null unless the server fills it, since the list has no initializer.
        /// </summary>
        public virtual List<string> MissingProfileNames { get; set; }

        public virtual Permissions AssignedPermissions { get; set; }

        public virtual User User { get; set; }

        public virtual bool FirstLogin { get; set; }

        public virtual List<ItemNameDict> ItemNameDicts { get; set; }
    }
}
