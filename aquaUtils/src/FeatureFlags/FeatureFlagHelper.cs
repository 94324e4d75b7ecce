/*
 * Evaluates LaunchDarkly feature flags for a FeatureFlagContext. Every lookup first maps the
 * context to an SDK Context through CreateLdContext. It then asks the injected client for the
 * variation, which returns the given default when the flag cannot be evaluated.
 */
using System;
using LDUtils = LaunchDarkly.Sdk;

namespace aqua.Utils.FeatureFlags
{
    public class FeatureFlagHelper : IFeatureFlagHelper
    {
        public static readonly string TenantName = nameof(FeatureFlagContext.TenantName);
        /// <summary>
        /// Attribute name under which IsTrialTenant is sent.
        /// </summary>
        public static readonly string IsTrialUser = "IsTrialUser";

        private readonly LDUtils.Server.Interfaces.ILdClient _client;

        public FeatureFlagHelper(LDUtils.Server.Interfaces.ILdClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Has no user, so CreateLdContext gives it the fixed server key.
        /// </summary>
        public static FeatureFlagContext CreateStartupContext()
        {
            return new FeatureFlagContext();
        }

        public static LDUtils.Context CreateLdContext(FeatureFlagContext context)
        {
            // Customer 7 with user id 42 gives the key "7_42". A context without a user, such as
            // the startup one, gets the constant key, so all such calls are evaluated as one
            // context.
            var key = context.User == null ? "server-csp-helper" : $"{context.CustomerId}_{context.User.Id}";
            var ldContextBuilder = LDUtils.Context.Builder(LDUtils.ContextKind.Of("user"), key);

            if (context.User != null)
            {
                ldContextBuilder.Name(context.User.UserName);
            }

            // Tenant name and trial flag are set on every context, with or without a user.
            ldContextBuilder.Set(TenantName, LDUtils.LdValue.Of(context.TenantName))
                .Set(IsTrialUser, LDUtils.LdValue.Of(context.IsTrialTenant));

            return ldContextBuilder.Build();
        }


        private T GetFlag<T>(FeatureFlagContext context, Func<LDUtils.Context, T> action)
        {
            var ldContext = CreateLdContext(context);

            return action(ldContext);
        }

        public bool GetBooleanFlag(string key, FeatureFlagContext context, bool defaultValue = false)
        {
            return GetFlag(context, ldContext => _client.BoolVariation(key, ldContext, defaultValue));
        }

        public string GetStringFlag(string key, FeatureFlagContext context, string defaultValue = "")
        {
            return GetFlag(context, ldContext => _client.StringVariation(key, ldContext, defaultValue));
        }
    }
}
