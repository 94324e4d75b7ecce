using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// The license profiles of a login and what became of each; kept with the session as JSON.
    /// </summary>
    [Serializable]
    public class LicenseProfilesUtilizationInfo
    {
        public virtual List<LicenseProfileUtilizationInfo> Entries { get; set; } = new List<LicenseProfileUtilizationInfo>();

        public virtual void Add(LicenseProfileUtilizationInfo _entry)
        {
            Entries.Add(_entry);
        }

        /// <summary>
        /// True if a profile asked for was not assigned.
        /// </summary>
        public virtual bool IsIncludeMissing()
        {
            return GetMissing().Any();
        }

        /// <summary>
        /// The profiles asked for that were not assigned.
        /// </summary>
        public virtual IEnumerable<LicenseProfileUtilizationInfo> GetMissing()
        {
            return Entries.Where(e => e.Utilization != LicenseProfileUtilization.Assigned).ToList();
        }

        public virtual string ToJSON()
        {
            return JsonConvert.SerializeObject(Entries);
        }

        /// <summary>
        /// Reads what <see cref="ToJSON"/> wrote; null or empty gives no entries.
        /// </summary>
        public static LicenseProfilesUtilizationInfo FromJSON(string _json)
        {
            LicenseProfilesUtilizationInfo result = new LicenseProfilesUtilizationInfo();
            if (!string.IsNullOrWhiteSpace(_json))
            {
                result.Entries = JsonConvert.DeserializeObject<List<LicenseProfileUtilizationInfo>>(_json) ?? new List<LicenseProfileUtilizationInfo>();
            }
            return result;
        }
    }
}
