/*
 * Applies the same compatibility rule as for agents to desktop clients, using the
 * CompatibleDesktopFromVersion setting. An equal version passes, a newer one fails with a warning,
 * and an older one passes only at or above the setting. Unlike the agent check, blank or badly
 * split input is rejected before the server version is fetched.
 */
using System;
using aqua.Interfaces;
using log4net;

namespace aqua.Utils.Validators
{
    public class DesktopValidator : IVersionValidator
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof (DesktopValidator));

        private readonly IUserManager _userManager;

        public DesktopValidator(IUserManager userManager)
        {
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        }

        public bool ValidateVersion(string validatingVersion)
        {
            if (string.IsNullOrWhiteSpace(validatingVersion))
            {
                return false;
            }

            if (validatingVersion.Split('.').Length != 4)
            {
                return false; // too many or too few parts
            }

            string serverVersionString = _userManager.GetServerVersion();
            // Non-numeric parts make these constructors throw outside the try block, so the
            // exception reaches the caller.
            System.Version serverVersion = new System.Version(serverVersionString);
            System.Version validatingClientVerion = new System.Version(validatingVersion);

            // The client is compared against the server, so the sign is the reverse of the agent
            // check: positive means the client is newer.
            int result = validatingClientVerion.CompareTo(serverVersion);

            //Greater version than server
            if (result > 0)
            {
                _log.Warn(
                    $"Desktop client version {validatingVersion} is greater than server version {serverVersionString}");
                return false;
            }

            //Equal to server version
            if (result == 0)
            {
                return true;
            }

            //Older version than server version -> checking minimum compatible version
            try
            {
                // Reached only for clients older than the server.
                string compatibleDesktopVersionString = _userManager.GetServerDescriptor().CompatibleDesktopFromVersion;

                if (compatibleDesktopVersionString.Split('.').Length != 4)
                {
                    return false; // too many or too few parts
                }

                System.Version compatibleDesktopVersion = new System.Version(compatibleDesktopVersionString);

                if (compatibleDesktopVersion <= validatingClientVerion)
                {
                    return true; // ok
                }
            }
            catch (Exception ex)
            {
                // A missing or unparsable setting is logged and the client is rejected.
                _log.Warn($"Server version {serverVersionString} is greater than desktop client version {validatingVersion}. " +
                          $"Retrieving CompatibleDesktopFromVersion from configuration file causes Exception {ex.Message}.");
            }

            return false;
        }
    }


}
