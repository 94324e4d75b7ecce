using System;
using aqua.Dto.RightsManagement;

namespace aqua.Dto.Dynamic
{
    [Serializable]
    public class RoleReplacement
    {
        /// <summary>A role to delete and the role its assignments get instead.</summary>
        public virtual Role RoleToDelete { get; set; }
        public virtual Role ReplacementRole { get; set; }
    }
}
