/*
 * A process-wide singleton keeps a Jira login and password per server URL in memory. Storing again
 * for the same URL replaces the entry, and a lookup with an unknown, null or empty URL returns
 * null.
 */
using System;
using System.Collections.Generic;

namespace aquaSyncConfiguration.Common.Jira
{
  public class JiraCredentialsCache
  {
    private IDictionary<string, JiraCredentials> _CredentialsByUrl = new Dictionary<string, JiraCredentials>();

    private static JiraCredentialsCache _Instance = new JiraCredentialsCache();

    public static JiraCredentialsCache Instance { get { return _Instance; } }

    public JiraCredentials GetCredentials(string _url)
    {
      if (String.IsNullOrEmpty(_url)
        || false == _CredentialsByUrl.ContainsKey(_url))
      {
        return null;
      }

      return _CredentialsByUrl[_url];
    }

    /// <summary>
    /// A null URL makes the dictionary indexer throw ArgumentNullException.
    /// </summary>
    public void StoreCredentials(string _url, string _login, string _password)
    {
      _CredentialsByUrl[_url] = new JiraCredentials(_login, _password);
    }
  }

  public class JiraCredentials
  {
    public JiraCredentials(string _login, string _pasword)
    {
      Login = _login;
      Password = _pasword;
    }

    public string Login { get; private set; }
    public string Password { get; private set; }

  }
}
