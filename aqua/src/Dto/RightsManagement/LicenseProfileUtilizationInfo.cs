using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// One license profile of a login and what became of it.
    /// </summary>
    [Serializable]
    public class LicenseProfileUtilizationInfo
    {
        public virtual string ProfileCode { get; set; }

        /// <summary>
        /// Asked for as a floating (not named) license.
        /// </summary>
        public virtual bool AsFloating { get; set; }

        public virtual LicenseProfileUtilization Utilization { get; set; }
    }
}
