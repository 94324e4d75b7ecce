/*
 * Pairs a list of minimal user records with a list of user ids.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.UserObjects;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class ManageableUsers
    {
        public virtual List<UserMinimal> ManagedUsers { get; set; }
        /// <summary>
        /// Holds plain int ids; both lists default to null.
        /// </summary>
        public virtual List<int> UsersWithActiveProfileAssignments { get; set; }
    }
}
