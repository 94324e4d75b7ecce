using System;

namespace aqua.Dto.Security
{
    /// <summary>
    /// Versions the client and the server report at login, with where to get a compatible client.
    /// </summary>
    [Serializable]
    public class LoginVersionInfo
    {
        public virtual string ClientDownloadUrl { get; set; }

        public virtual string ClientVersion { get; set; }

        public virtual string MinCompatibleVersion { get; set; }

        public virtual string ServerVersion { get; set; }
    }
}
