// Small stand-in for the NSspi library (a wrapper of the Windows SSPI), written from this project's callers.
using System;

namespace NSspi.Credentials
{
    /// <summary>
    /// Credentials of one security package (for example "Negotiate"). The stand-in acquires no
    /// credential handle: there is no SSPI here.
    /// </summary>
    public abstract class Credential : IDisposable
    {
        protected Credential(string package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }
            SecurityPackage = package;
        }

        /// <summary>Name of the security package the credential is for.</summary>
        public string SecurityPackage { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Credentials a server uses to accept client tokens.
    /// </summary>
    public class ServerCredential : Credential
    {
        public ServerCredential(string package)
            : base(package)
        {
        }
    }
}
