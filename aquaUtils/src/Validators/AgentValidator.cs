/*
 * Decides whether an agent with a given four-part version may work with this server. An agent with
 * the same version as the server passes, and a newer one fails with a warning. An older one passes
 * only when it is at or above the CompatibleAgentsFromVersion setting from the server descriptor.
 * Blank input, or a version with other than four dot-separated parts, fails.
 */
using System;
using aqua.Interfaces;
using log4net;

namespace aqua.Utils.Validators
{
    public class AgentValidator : IVersionValidator
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(AgentValidator));

        private readonly IUserManager _userManager;

        public AgentValidator(IUserManager userManager)
        {
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        }

        public bool ValidateVersion(string validatingVersion)
        {
            // Read before the input checks, so the server version is fetched even for input that
            // is then rejected.
            string serverVersionString = _userManager.GetServerVersion();

            if (string.IsNullOrWhiteSpace(validatingVersion))
            {
                return false;
            }

            if (validatingVersion.Split('.').Length != 4)
            {
                return false; // too many or too few parts
            }

            // A part that is not a number makes these constructors throw, and the exception is not
            // caught here.
            System.Version serverVersion = new System.Version(serverVersionString);
            System.Version validatingAgentVerion = new System.Version(validatingVersion);

            // Positive means the server is newer than the agent.
            int result = serverVersion.CompareTo(validatingAgentVerion);
            if (result > 0)
            {
                try
                {
                    string compatibleAgentsVersionString = _userManager.GetServerDescriptor().CompatibleAgentsFromVersion;
                    if (compatibleAgentsVersionString.Split('.').Length != 4)
                    {
                        return false; // too many or too few parts
                    }
                    System.Version compatibleAgentsVersion = new System.Version(compatibleAgentsVersionString);
                    if (compatibleAgentsVersion.CompareTo(validatingAgentVerion) <= 0)
                    {
                        return true; // ok                        
                    }

                }
                catch (Exception ex)
                {
                    // Any failure reading or parsing the setting, including a missing value, is
                    // logged and ends in false.
                    _Log.Warn($"Server version {serverVersionString} is greater than agent version {validatingVersion}. " +
                              $"Retrieving CompatibleAgentsFromVersion from configuration file causes Exception {ex.Message}.");
                }
                return false;
            }

            if (result < 0)
            {
                _Log.Warn(
                    $"Agent version {validatingVersion} is greater than server version {serverVersionString}");
                return false;
            }

            return true;
        }
    }
}
