/*
 * Logs the configuration client in to an aqua server and keeps the result in static state for the
 * rest of the program. Login first points the interface at the server and checks that the client
 * version is compatible. It then encrypts the credentials with the server's public key and logs
 * in. On success it stores the session, the credentials, the server descriptor and the user.
 * ReLogin later reuses those stored credentials, and CurrentUser and ServerDescriptor expose the
 * rest.
 */
using System;
using System.Net;
using System.Runtime.Remoting;
using System.Windows.Forms;

using aqua;
using aqua.Dto;
using aqua.Dto.Security;
using aqua.Exceptions;
using aqua.Utils;

using DevExpress.XtraEditors;

using log4net;

using aquaSyncConfiguration.Properties;

namespace aquaSyncConfiguration.ManagerClasses
{
    public static class SecurityManager
    {
        private static ILog _Log = LogManager.GetLogger(typeof(SecurityManager));
        private static LoginContainer _LoggedInUser;
        private static AquaServerDescriptor  _AquaServerDescriptor = null;
        private static aqua.Dto.User _user;

        /// <summary>
        /// Returns false on every failure path. A message box is shown for version, network and
        /// permission errors, but a null user gives false without any message.
        /// </summary>
        public static bool Login(string _userName, string _password, string _server, int _serverPort, bool _useHttps)
        {
            // This must run first, because the version check and the login both go to the server
            // set here.
            InterfaceManager.SetServer(_server, _serverPort, _useHttps);

            _Log.Info("Starting login");
            try
            {
                // The version is checked before any credentials are sent. CheckVersionCompatible
                // shows its own message on a mismatch, and its exceptions land in the catches
                // below, where a RemotingException is reported as an old server version.
                if (!CheckVersionCompatible())
                {
                    return false;
                }
            }
            catch (RemotingException e)
            {
                _Log.Info("The server you specified has an old software version", e);
                XtraMessageBox.Show(SyncConfGlobalStrings.FormLogin_OldServerVersion, SyncConfGlobalStrings.FormLogin_LoginFailed, MessageBoxButtons.OK,MessageBoxIcon.Error);
                return false;
            }
            catch (WebException e)
            {
                _Log.Info("Cannot connect to server", e);
                XtraMessageBox.Show(SyncConfGlobalStrings.FormLogin_ErrorNetworkProblem, SyncConfGlobalStrings.FormLogin_LoginFailed, MessageBoxButtons.OK,MessageBoxIcon.Error);
                return false;
            }
            catch (Exception e)
            {
                _Log.Info("Cannot connect to server", e);
                XtraMessageBox.Show(SyncConfGlobalStrings.FormLogin_ErrorNetworkProblem,SyncConfGlobalStrings.FormLogin_LoginFailed,MessageBoxButtons.OK,MessageBoxIcon.Error);
                return false;
            }

            try
            {
                // The server's public key is set here, before the credentials below are encrypted
                // for sending.
                EncryptionContainer.UseServerKey(InterfaceManager.UserManager.GetServerDescriptor().CredentialPublicKey);
                LoginContainer login = new LoginContainer(_userName, _password);
                var user = InterfaceManager.UserManager.Login(login.EncryptedUsername(), login.EncryptedValue(), true, "admin").User;

                if (user != null)
                {
                    // State is assigned only after a non-null user comes back, so a failed login
                    // keeps the values of any earlier successful login.
                    InterfaceManager.StoreSession();
                    _LoggedInUser = login;
                    _AquaServerDescriptor = InterfaceManager.UserManager.GetServerDescriptor();

                    _user = user;
                    // Everthing fine so far, then allow client interface login!
                }
                else
                {
                    return false;
                }
                return true;

            }
            catch (PermissionException e)
            {
                _Log.Info("Incorrect user name or password!", e);
                XtraMessageBox.Show(PermissionExceptionStringHelper.GetLoginErrorMessageForUser(e.PermissionExceptionType), SyncConfGlobalStrings.FormLogin_LoginFailed, MessageBoxButtons.OK,MessageBoxIcon.Error);
                return false;
            }
            catch (Exception e)
            {
                _Log.Error("Error during login", e);
                MessageBox.Show(SyncConfGlobalStrings.FormLogin_ErrorNetworkProblem, SyncConfGlobalStrings.FormLogin_LoginFailed);
                return false;
            }


        }


        /// <summary>
        /// Needs a prior successful Login, because it reads the stored credentials and the current
        /// session id. Its exceptions are not caught here.
        /// </summary>
        public static void ReLogin()
        {
            string sessionId = InterfaceManager.SessionData.SessionId;

            InterfaceManager.UserManager.ReLogin(_LoggedInUser.EncryptedUsername(), _LoggedInUser.EncryptedValue(), false, "admin", sessionId);
            InterfaceManager.StoreSession();
        }

        private static bool CheckVersionCompatible()
        {
            // The executing assembly's version is what gets sent to the server for the
            // compatibility check.
            string clientVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            LoginVersionInfo versionInfo = new LoginVersionInfo(); 
            if (!InterfaceManager.UserManager.CheckVersion(clientVersion, out versionInfo))
            {
                XtraMessageBox.Show(string.Format(SyncConfGlobalStrings.FormLogin_CompatibleVersionInfo, versionInfo.MinCompatibleVersion, versionInfo.ClientVersion),
                    SyncConfGlobalStrings.FormLogin_LoginFailed,MessageBoxButtons.OK,MessageBoxIcon.Error);
                return false; 
            }
            return true;
        }

        /// <summary>
        /// Null until a Login succeeds, and the same holds for ServerDescriptor.
        /// </summary>
        public static aqua.Dto.User CurrentUser
        {
            get { return _user; }
        }

        public static AquaServerDescriptor ServerDescriptor
        {
            get { return _AquaServerDescriptor; }
        }
    }
}
