/*
 * Plain data holder for the customer, user, tenant name and trial flag that feature flag lookups
 * turn into an evaluation context.
 */
using aqua.Dto;

namespace aqua.Utils.FeatureFlags
{
    public class FeatureFlagContext
    {
        public int CustomerId { get; set; }

        public User User { get; set; }

        public string TenantName { get; set; }

        public bool IsTrialTenant { get; set; }
    }
}
