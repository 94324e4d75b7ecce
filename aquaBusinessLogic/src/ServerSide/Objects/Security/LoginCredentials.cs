/*
 * Takes the login fields the client sends, checks that the timestamps in the user-name and
 * password bytes agree, and then validates the password against the stored credential or unexpired
 * tokens. SetDataFromDb must load the user before validate, which reports failure by throwing
 * PermissionException.
 */
namespace aqua.BusinessLogic.ServerSide.Objects.Security
{
  using aqua.Dto;
  using aqua.Exceptions;
  using aqua.Utils;
  using System;
  using System.Collections.Generic;
  using System.Text;
  using log4net;

  public class LoginCredentials
  {
    private static ILog _Log = LogManager.GetLogger("UserLog");

    private int _Id;
    private string _CredentialsFromDb;
    private long _LastLogin;

    private string _suppliedUserName;
    private string _suppliedDomainName;
    private byte[] _suppliedPassword;
    private long _suppliedLoginTime;

    public int Id { get => _Id; set => _Id = value; }

    public string CredentialsFromDb { get => _CredentialsFromDb; set => _CredentialsFromDb = value; }

    public long LastLogin { get => _LastLogin; set => _LastLogin = value; }

    /// <summary>
    /// The first 10 bytes of the user-name array are skipped when decoding the name as UTF-16;
    /// getLongFromBytes is then given both whole arrays to read their timestamps.
    /// </summary>
    public LoginCredentials(byte[] _userNameBytes, byte[] _passwordBytes)
    {
      UnicodeEncoding enc = new UnicodeEncoding();
      _suppliedUserName = enc.GetString(_userNameBytes, 10, _userNameBytes.Length - 10);
      // Splits only when '@' is past the first character; "@x" is kept whole. If there are several
      // '@', the domain is the second part only.
      if (_suppliedUserName.IndexOf('@') > 0)
      {
        var strings = _suppliedUserName.Split('@');
        _suppliedUserName = strings[0];
        _suppliedDomainName = strings[1];
      }
      _suppliedPassword = _passwordBytes;

      long passwordTime = aquaCrypto.getLongFromBytes(_passwordBytes);
      long userTime = aquaCrypto.getLongFromBytes(_userNameBytes);
      if (Math.Abs(passwordTime - userTime) > 100000000) //if the difference in time is >10s we dont attempt login
      {
        _Log.Warn("Login failed, Mismatching time on user and password for " + _suppliedUserName);
        throw new PermissionException("Mismatching UserName and Password supplied!",
          PermissionExceptionType.AuthenticationFailed);
      }
      // The password's timestamp becomes the login time.
      _suppliedLoginTime = passwordTime;
    }

    public string getSuppliedUserName()
    {
      return _suppliedUserName;
    }

    public string getSuppliedDomainName()
    {
      return _suppliedDomainName;
    }

    public long getSuppliedLoginTime()
    {
      return _suppliedLoginTime;
    }

    public byte[] getSuppliedPassword()
    {
      return _suppliedPassword;
    }

    public IList<AquaUserToken> TokensFromDB { get; set; }

    public bool validate()
    {
      // Id 0 means no user was loaded, so validation fails as if the user did not exist.
      if ((_CredentialsFromDb == null && TokensFromDB == null) || Id == 0) // no such user
      {
        _Log.Info("Login failed, User'" + _suppliedUserName + "' does not exist.");

        throw new PermissionException("Failed Login.", PermissionExceptionType.AuthenticationFailed, LoginIncidentReason.WrongCredentials);
      }

      // The supplied password and the user Id are put into the stored credential format; the login
      // passes if that result equals the stored credential or any token.
      string myCredentials = aquaCrypto.getDbCredentialFormat(_suppliedPassword, Id);

      if (!myCredentials.Equals(CredentialsFromDb) && !IsAnyTokenValid(myCredentials))
      {
        _Log.Info("Login failed, Password mismatch for user:" + _suppliedUserName);

        throw new PermissionException("Failed Login.", PermissionExceptionType.AuthenticationFailed, LoginIncidentReason.WrongCredentials);
      }

      _Log.Info("Login succeeded for user:" + _suppliedUserName);
      return true;
    }

    /// <summary>
    /// A token counts only if it equals the supplied value and ExpiresAt, compared in UTC, is still
    /// in the future; a null list never matches.
    /// </summary>
    private bool IsAnyTokenValid(string suppliedToken)
    {
      if (TokensFromDB == null)
      {
        return false;
      }

      foreach (var token in TokensFromDB)
      {
        if (suppliedToken.Equals(token.Token) && token.ExpiresAt > DateTime.UtcNow)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// A null password leaves the stored credential unchanged. A null or empty token list leaves
    /// TokensFromDB as it was. The user must not be null, since its fields are read.
    /// </summary>
    public void SetDataFromDb(User _user, UserPassword _userPassword, IList<AquaUserToken> aquaUserTokens = null)
    {
      if (_userPassword != null)
        _CredentialsFromDb = _userPassword.Password;

      if (aquaUserTokens != null && aquaUserTokens.Count > 0)
      {
        TokensFromDB = aquaUserTokens;
      }

      _LastLogin = _user.LastLogin;
      _Id = _user.Id;
    }
  }
}
