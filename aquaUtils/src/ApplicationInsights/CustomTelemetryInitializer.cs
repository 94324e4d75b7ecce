/*
 * Stamps each telemetry item with a fixed role name and assembly version. It fills the
 * authenticated user id and session id from the current logging context only where the item has
 * none. The session id is stored as a lowercase SHA-256 hex digest, not the raw value.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using System.Reflection;
using Microsoft.ApplicationInsights;
using System;
using System.Security.Cryptography;
using System.Text;
using aqua.Logging;

namespace aqua.Utils.ApplicationInsights
{
    public class CustomTelemetryInitializer : ITelemetryInitializer
    {
        private readonly string _appVersion;
        private readonly ILoggingContextHelper _loggingContextHelper;
        private readonly string _roleName;

        public CustomTelemetryInitializer(
            ILoggingContextHelper loggingContextHelper,
            string roleName)
        {
            _loggingContextHelper = loggingContextHelper;
            _roleName = roleName;
            // This reads the version once, from the assembly holding this class.
            _appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public void Initialize(ITelemetry telemetry)
        {
            // The context is read anew for every telemetry item.
            var loggingContext = _loggingContextHelper.GetLoggingContext();

            telemetry.Context.Cloud.RoleName = _roleName;
            telemetry.Context.Component.Version = _appVersion;

            // An existing user id is kept. Both ids are needed: customer 12 and user 34 give
            // "12:34".
            if (telemetry.Context.User.AuthenticatedUserId == null
                && loggingContext.CustomerId.HasValue
                && loggingContext.UserId.HasValue)
            {
                telemetry.Context.User.AuthenticatedUserId = $"{loggingContext.CustomerId}:{loggingContext.UserId}";
            }

            // An existing session id is kept. A null context session leaves it unset.
            if (telemetry.Context.Session.Id == null && loggingContext.SessionId != null)
            {
                telemetry.Context.Session.Id = GetSha256Hash(loggingContext.SessionId);
            }
        }

        /// <summary>
        /// The 32 hash bytes become 64 hex characters, two per byte, hence the builder capacity.
        /// </summary>
        private static string GetSha256Hash(string value)
        {
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(value));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
