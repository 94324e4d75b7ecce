using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.RightsManagement;

namespace aqua.Dto.Resources.Meeting
{
    public static class LicenseProfileUsageInfo
    {
        /// <summary>
        /// Profile code -> number of active users with that licence profile, for every profile of the
        /// customer's licences (profiles nobody uses get 0).
        /// </summary>
        public static IDictionary<string, int> PrepareDictionary<TProfileInstance>(IDictionary<string, TProfileInstance> _profileInstances, IList<UserAssignedProfile> _assignedProfiles)
        {
            var result = new Dictionary<string, int>();
            if (_profileInstances != null)
            {
                foreach (var code in _profileInstances.Keys)
                {
                    result[code] = 0;
                }
            }
            if (_assignedProfiles != null)
            {
                foreach (var group in _assignedProfiles.Where(p => p.ProfileCode != null && p.Status == UserStatus.Active).GroupBy(p => p.ProfileCode))
                {
                    result[group.Key] = group.Count();
                }
            }
            return result;
        }
    }
}
