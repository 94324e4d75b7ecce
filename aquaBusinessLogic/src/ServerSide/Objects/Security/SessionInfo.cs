/*
 * Per-session state (login, last action and last permission denial times, user and customer ids)
 * with variants for agent and trusted-client sessions, which use fixed fake user ids.
 * toBase64String packs the times, the user id and 15 token bytes into 43 bytes and encrypts them;
 * fromBase64String reverses this.
 */
namespace aqua.BusinessLogic.ServerSide.Objects.Security
{
  using aqua.Dto;
  using aqua.Dto.Security;
  using aqua.Utils;
  using System;

  public class SessionInfo
  {
    public long LoginTime;
    public long LastAction;
    public long LastPermissionDenial;
    public int UserId;
    public int CustomerId;
    private string _SessionId;

    public SessionInfo()
    {
    }

    public SessionInfo(long loginTime, int userId, int customerId)
    {
      LoginTime = loginTime;
      // Both activity times start at the login time.
      LastPermissionDenial = loginTime;
      LastAction = loginTime;
      UserId = userId;
      CustomerId = customerId;
    }

    public string toBase64String(string _sessionToken)
    {
      // Layout: LoginTime at 0, LastAction at 8, LastPermissionDenial at 16 (8 bytes each), UserId
      // at 24 (4 bytes), token at 28 (15 bytes), 43 in total. CustomerId and SessionId are not
      // included. The token must decode to at least 15 bytes; any extra bytes are dropped.
      byte[] bytes = new byte[43];
      Array.Copy(aquaCrypto.getBytesFromLong(LoginTime), 0, bytes, 0, 8);
      Array.Copy(aquaCrypto.getBytesFromLong(LastAction), 0, bytes, 8, 8);
      Array.Copy(aquaCrypto.getBytesFromLong(LastPermissionDenial), 0, bytes, 16, 8);
      Array.Copy(aquaCrypto.getBytesFromInt(UserId), 0, bytes, 24, 4);
      Array.Copy(Convert.FromBase64String(_sessionToken), 0, bytes, 28, 15);

      // encrypt the result
      return Convert.ToBase64String(aquaCrypto.encryptPublic(bytes));
    }

    /// <summary>
    /// Restores the three times and UserId from the decrypted layout, and returns the 15 token
    /// bytes as Base64. CustomerId is not restored.
    /// </summary>
    public string fromBase64String(string _base64)
    {
      byte[] decryptedBytes = aquaCrypto.decryptPublic(Convert.FromBase64String(_base64));
      byte[] tmpBytes = new byte[15];
      Array.Copy(decryptedBytes, 0, tmpBytes, 0, 8);
      LoginTime = aquaCrypto.getLongFromBytes(tmpBytes);
      Array.Copy(decryptedBytes, 8, tmpBytes, 0, 8);
      LastAction = aquaCrypto.getLongFromBytes(tmpBytes);
      Array.Copy(decryptedBytes, 16, tmpBytes, 0, 8);
      LastPermissionDenial = aquaCrypto.getLongFromBytes(tmpBytes);
      Array.Copy(decryptedBytes, 24, tmpBytes, 0, 4);
      UserId = aquaCrypto.getIntFromBytes(tmpBytes);
      Array.Copy(decryptedBytes, 28, tmpBytes, 0, 15);
      return Convert.ToBase64String(tmpBytes);
    }

    public string SessionId { get => _SessionId; set => _SessionId = value; }

    public UserWithCustomer GetUserWithCustomer()
    {
      return new UserWithCustomer(UserId, CustomerId);
    }
  }

  public class SessionInfoAgent : SessionInfo
  {
    private string _AgentCode;

    public SessionInfoAgent()
    {
    }

    /// <summary>
    /// Agent sessions carry a fixed fake user id and keep the agent code alongside.
    /// </summary>
    public SessionInfoAgent(long _loginTime, int _customerId, string _agentCode)
      : base(_loginTime, LogicalCallContextData.AgentFakeUserId, _customerId)
    {
      _AgentCode = _agentCode;
    }

    public string AgentCode { get => _AgentCode; set => _AgentCode = value; }
  }

  public class SessionInfoTrustedClient : SessionInfo
  {
    public SessionInfoTrustedClient()
    {
    }

    /// <summary>
    /// Trusted-client sessions use their own fixed fake user id.
    /// </summary>
    public SessionInfoTrustedClient(long _loginTime, int _customerId)
      : base(_loginTime, LogicalCallContextData.TrustedClientFakeUserId, _customerId)
    {
    }
  }
}
