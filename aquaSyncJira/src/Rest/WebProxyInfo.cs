/*
 * IWebProxy built from proxy settings: a URL plus optional user, password and domain. With no URL
 * every host is bypassed and GetProxy returns null, and with a URL every request goes through it.
 * GetInfo gives a readable summary.
 */
using System;
using System.Net;

namespace aqua.SyncJira.Rest
{
    public class WebProxyInfo : IWebProxy
    {
        private Uri _ProxyUri;
        ICredentials _Credentials;

        public WebProxyInfo(String _proxyUrl, String _proxyUsername, String _proxyPassword, String _proxyDomain)
        {
            // An empty URL leaves both the URI and the credentials null. new Uri throws
            // UriFormatException for a URL it cannot parse, including a relative one.
            if (!String.IsNullOrEmpty(_proxyUrl))
            {
                _ProxyUri = new Uri(_proxyUrl);
                // Credentials are created only when a username is given, and the domain is passed
                // only when it is non-empty.
                if (!String.IsNullOrEmpty(_proxyUsername))
                {
                    if (!String.IsNullOrEmpty(_proxyDomain))
                    {
                        _Credentials = new NetworkCredential(_proxyUsername, _proxyPassword, _proxyDomain);
                    }
                    else
                    {
                        _Credentials = new NetworkCredential(_proxyUsername, _proxyPassword);
                    }
                }
            }
        }

        public ICredentials Credentials
        {
            get
            {
                return this._Credentials;
            }
            set
            {
                this._Credentials = value;
            }
        }

        /// <summary>
        /// Returns the same proxy for every destination, or null when none is configured.
        /// </summary>
        public Uri GetProxy(Uri destination)
        {
            return _ProxyUri;
        }

        public Boolean IsBypassed(Uri host)
        {
            return _ProxyUri == null;

        }

        /// <summary>
        /// The password is never included. Credentials of another type, set through the setter,
        /// give a fixed fallback text. A username without a domain shows an empty domain, since
        /// NetworkCredential defaults it to empty.
        /// </summary>
        public String GetInfo()
        {
            if (_ProxyUri == null)
            {
                return "No proxy configured";
            }

            string result = String.Format("Proxy configured {0}", this._ProxyUri.AbsoluteUri);
            if (this._Credentials != null)
            {
                result += " with authentication ";
                NetworkCredential nwc = this._Credentials as NetworkCredential;
                if (nwc != null)
                {
                    result += String.Format("username={0}, domain={1}", nwc.UserName, nwc.Domain);
                }
                else
                {
                    result += "(cannot extract information)";
                }
            }
            return result;
        }
    }
}
