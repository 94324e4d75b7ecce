using System;

namespace aqua.Dto.Welcome
{
    /// <summary>
    /// Ids of the built-in roles of the operating organisation.
    /// </summary>
    [Serializable]
    public enum MotherBodyRoleId
    {
        ADMIN,
    }
}
