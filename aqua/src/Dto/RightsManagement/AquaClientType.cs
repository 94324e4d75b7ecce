using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// The kind of client a session logs in with; each needs its own login permission.
    /// </summary>
    [Serializable]
    public enum AquaClientType
    {
        Unknown = 0,
        Desktop = 1,
        Web = 2,
        Agent = 3,
        SyncConfiguration = 4,
    }
}
