/*
 * Reads boolean or string feature flags for a context, with defaults of false and empty string.
 */
namespace aqua.Utils.FeatureFlags
{
    public interface IFeatureFlagHelper
    {
        bool GetBooleanFlag(string key, FeatureFlagContext context, bool defaultValue = false);
        string GetStringFlag(string key, FeatureFlagContext context, string defaultValue = "");
    }
}
