// Small stand-in for the LaunchDarkly server SDK, written from the project's callers.
namespace LaunchDarkly.Sdk.Server.Interfaces
{
    /// <summary>
    /// Evaluates feature flags for a context; returns the default value when the flag cannot be evaluated.
    /// </summary>
    public interface ILdClient
    {
        bool BoolVariation(string key, Context context, bool defaultValue = false);

        string StringVariation(string key, Context context, string defaultValue);
    }
}
