namespace aqua.BusinessLogic.ServerSide.Objects.Security
{
  using System;
  using System.Collections.Generic;
  using aqua.Dto.RightsManagement;

  /// <summary>
  /// Licence-related helpers for logins.
  /// </summary>
  public static class LicenseUtils
  {
    /// <summary>
    /// Client ids the clients send at login, by client type. The sync configuration tool logs in
    /// as "admin", the Jira sync module its sync user as "SyncJiraRest".
    /// </summary>
    private static readonly IDictionary<string, AquaClientType> _ClientTypesById =
      new Dictionary<string, AquaClientType>(StringComparer.OrdinalIgnoreCase)
      {
        { "admin", AquaClientType.SyncConfiguration },
        { "sync", AquaClientType.SyncConfiguration },
        { "SyncJiraRest", AquaClientType.SyncConfiguration },
        { "desktop", AquaClientType.Desktop },
        { "web", AquaClientType.Web },
        { "agent", AquaClientType.Agent },
      };

    /// <summary>
    /// The client type of a client id; Unknown for an empty or unknown id (such a client gets no
    /// login permission).
    /// </summary>
    public static AquaClientType GetAquaClientTypeByClientId(string _clientId)
    {
      AquaClientType clientType;
      if (!string.IsNullOrEmpty(_clientId) && _ClientTypesById.TryGetValue(_clientId.Trim(), out clientType))
      {
        return clientType;
      }
      return AquaClientType.Unknown;
    }
  }
}
