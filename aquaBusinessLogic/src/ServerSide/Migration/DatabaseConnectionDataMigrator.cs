/*
 * Converts stored database connection passwords from their old RSA-encrypted form. Each connection
 * not yet flagged as migrated is loaded, its encrypted password is decrypted with a built-in key
 * and assigned back to the connection data, and the data is written back as XML with the flag set.
 * Ids are read up front in a read-only session. Every connection then gets its own read-write
 * session and commit, so progress survives a later failure and a rerun picks up only the
 * connections that are still unflagged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using aqua.Dto.ProcessEngine.Database;
using aqua.DataAccess.NHibernateSupport;
using log4net;
using NHibernate.Linq;
using System.Security.Cryptography;
using System.Text;

namespace aqua.BusinessLogic.ServerSide.Migration
{
  public class DatabaseConnectionDataMigrator : IDatabaseConnectionDataMigrator
  {
    private static readonly ILog _Log = LogManager.GetLogger(typeof(DatabaseConnectionDataMigrator));
    private readonly ISessionScopeProvider _sessionScopeProvider;

    private const string _oldPrivateKeyString =
      "<RSAKeyValue>OLD_PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";

    public DatabaseConnectionDataMigrator(ISessionScopeProvider sessionScopeProvider)
    {
      _sessionScopeProvider = sessionScopeProvider;
    }

    public void PerformMigration()
    {
      var connectionIds = GetConnectionIdsToMigrate();
      foreach (var id in connectionIds)
      {
        using (var sessionScope = _sessionScopeProvider.CreateReadWriteSessionScope())
        {
          var connection = sessionScope.Session.Get<DatabaseConnection>(id);
          try
          {
            var connectionData = connection.ConnectionData;
            if (connectionData is IDatabaseConnectionData data)
            {
              migrate(data);
            }

            // Connections whose data is not IDatabaseConnectionData are still flagged and
            // re-serialized, so they are not queried again.
            connection.IsMigrated = true;
            connection.ConnectionDataXml = connectionData.ToXml();
          }
          catch (Exception ex)
          {
            _Log.Error($"Failed to migrate connection with id {id}", ex);
            // Rethrowing stops the loop. Connections committed earlier keep their flag, and this
            // one stays unflagged because Commit is not reached.
            throw;
          }

          sessionScope.Commit();

          _Log.Info($"Database connection data with Id {id} was migrated successfully.");
        }
      }
    }

    private System.Collections.Generic.List<int> GetConnectionIdsToMigrate()
    {
      using (var sessionScope = _sessionScopeProvider.CreateReadOnlySessionScope())
      {
        return (from p in sessionScope.Session.Query<DatabaseConnection>() where !p.IsMigrated select p.Id).ToList();
      }
    }

    private void migrate(IDatabaseConnectionData databaseConnection)
    {
      var cryptedPassword = databaseConnection.CryptedPassword;
      
      var password = oldDecrypt(cryptedPassword);

      databaseConnection.Password = password;
    }

    [ExcludeFromCodeCoverage]
    private string oldDecrypt(string cryptedPassword)
    {
      // A connection without a stored encrypted password gets a null password instead of failing
      // the Base64 decode.
      if (cryptedPassword == null)
      {
        return null;
      }

      using (var privateKeyRsa = RSA.Create())
      {
        privateKeyRsa.FromXmlString(_oldPrivateKeyString);
        // The stored value is the Base64 text of the RSA ciphertext. After PKCS#1 v1.5 decryption
        // the bytes are read as UTF-16 little-endian, which is what Encoding.Unicode means.
        byte[] decryptedByteArr = Convert.FromBase64String(cryptedPassword);
        decryptedByteArr = privateKeyRsa.Decrypt(decryptedByteArr, RSAEncryptionPadding.Pkcs1);
        return Encoding.Unicode.GetString(decryptedByteArr);
      }
    }
  }
}
