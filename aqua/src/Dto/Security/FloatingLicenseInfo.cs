using System;

namespace aqua.Dto.Security
{
    /// <summary>
    /// A floating license: how many users may use it at the same time.
    /// </summary>
    [Serializable]
    public class FloatingLicenseInfo
    {
        public virtual bool APIOnly { get; set; }

        public virtual int NumberOfUsers { get; set; }

        public virtual string LicenseId { get; set; }
    }
}
