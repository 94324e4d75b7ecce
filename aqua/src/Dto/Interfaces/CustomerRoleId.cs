using System;

namespace aqua.Dto.Interfaces
{
    /// <summary>
    /// Ids of the built-in customer roles.
    /// </summary>
    [Serializable]
    public enum CustomerRoleId
    {
        Administrator = 1,
        ClientAdministrator = Administrator,
    }
}
