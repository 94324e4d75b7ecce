// Small stand-in for the NSspi library (a wrapper of the Windows SSPI), written from this project's callers.
// Windows single sign-on is a sign-in service that can't be had here: AcceptToken always reports a refused
// logon and the context is never formed, so no user name is ever handed out.
using System;

using NSspi.Credentials;

namespace NSspi.Contexts
{
    /// <summary>
    /// Server side of an SSPI authentication exchange.
    /// </summary>
    public class ServerContext : IDisposable
    {
        private readonly ServerCredential _credential;
        private readonly ContextAttrib _requestedAttribs;
        private bool _disposed;

        public ServerContext(ServerCredential cred, ContextAttrib requestedAttribs)
        {
            _credential = cred ?? throw new ArgumentNullException(nameof(cred));
            _requestedAttribs = requestedAttribs;
        }

        /// <summary>True once the exchange has completed; never the case in this stand-in.</summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Name of the authenticated client. Only available once the context is formed, which in
        /// this stand-in it never is.
        /// </summary>
        public string ContextUserName
        {
            get
            {
                CheckLifecycle();
                throw new InvalidOperationException("The context is not yet fully formed: no client was authenticated.");
            }
        }

        /// <summary>
        /// Processes a token of the client. Without SSPI no client can be authenticated: the call
        /// hands back no token and reports <see cref="SecurityStatus.LogonDenied"/>.
        /// </summary>
        public SecurityStatus AcceptToken(byte[] clientToken, out byte[] nextToken)
        {
            CheckLifecycle();
            nextToken = null;
            return SecurityStatus.LogonDenied;
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private void CheckLifecycle()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(ServerContext));
            }
        }
    }
}
