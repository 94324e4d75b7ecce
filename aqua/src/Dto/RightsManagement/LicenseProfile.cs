using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// A licensed permission profile: the permissions a user holding it may use at most.
    /// </summary>
    [Serializable]
    public class LicenseProfile
    {
        public LicenseProfile(string _code, string _name, bool _package, Permissions _permissions)
        {
            Code = _code;
            Name = _name;
            Package = _package;
            Permissions = _permissions ?? new Permissions();
        }

        public string Code { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// A package profile is sold as a bundle with other profiles.
        /// </summary>
        public bool Package { get; private set; }

        public Permissions Permissions { get; private set; }

        /// <summary>
        /// Same code, package flag and permissions (the name does not matter).
        /// </summary>
        public bool Matches(LicenseProfile _other)
        {
            return _other != null
                && string.Equals(Code, _other.Code, StringComparison.Ordinal)
                && Package == _other.Package
                && Permissions.ToString() == _other.Permissions.ToString();
        }
    }
}
