using aqua.Dto;
using aqua.Dto.RightsManagement;
using aqua.Dto.Security;

namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's UserManager (exposed at "UserManager.soap"); the client calls it through
    /// Activator.GetObject. Holds the methods that the callers use.
    /// </summary>
    public interface IUserManager
    {
        bool CheckVersion(string _clientVersion, out LoginVersionInfo _versionInfo);

        AquaServerDescriptor GetServerDescriptor();

        string GetServerVersion();

        /// <summary>
        /// Updates an aqua session (for example in case of locking).
        /// </summary>
        bool KeepAlive(string _clientVersion, out LoginVersionInfo _loginVersionInfo);

        void KeepAlive();

        void LogOut(string _userData);

        /// <summary>
        /// Log in as an Aqua user. The user is authentication is performed through ServerAuthMnager (look there for details).
        /// </summary>
        LoginResult Login(byte[] _userName, byte[] _password, bool _getUserData, string _clientId);

        /// <summary>
        /// Login in the case where the login token has failed and another signon is required.
        /// The previous session, if given, is reattached to the new one.
        /// </summary>
        LoginResult ReLogin(byte[] _userName, byte[] _password, bool _getUserData, string _clientId, string _previousSessionId);
    }
}
