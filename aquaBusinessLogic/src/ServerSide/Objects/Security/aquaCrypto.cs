namespace aqua.BusinessLogic.ServerSide.Objects.Security
{
  using System;
  using System.IO;
  using System.Security.Cryptography;
  using System.Text;
  using aqua.Dto.Security;
  using log4net;

  /// <summary>
  /// Credential handling of the server.
  /// <para>Transport: clients encrypt user names and passwords with the server's public RSA key
  /// (<see cref="encryptPublic"/>); the server decrypts them with its private key
  /// (<see cref="decryptPublic"/>). The same pair protects the session info handed to clients.
  /// A value is encrypted hybrid (<see cref="EncryptionContainer.Encrypt"/>).</para>
  /// <para>Plain credentials are laid out as the client builds them: the time in ticks (8 bytes,
  /// little endian), a 2-byte prefix and the text as UTF-16 (see
  /// <see cref="aqua.Dto.Security.EncryptionContainer"/>).</para>
  /// <para>Storage: <see cref="getDbCredentialFormat"/> derives the stored form of a password
  /// (PBKDF2 with the user id in the salt) from the text after the 10-byte head, so the time a
  /// client sent does not change it.</para>
  /// <para>The key pair is created on first use and kept in the key store of the account the
  /// server runs under (key container <see cref="KEY_CONTAINER_NAME"/>), so it stays the same
  /// across restarts.</para>
  /// </summary>
  public static class aquaCrypto
  {
    private static readonly ILog _Log = LogManager.GetLogger(typeof(aquaCrypto));

    #region Constants

    /// <summary>
    /// Name of the key container that holds the server's RSA key pair.
    /// </summary>
    public const string KEY_CONTAINER_NAME = "aquaServerCredentials";

    /// <summary>
    /// Bytes before the text in a plain credential: time (8) and prefix (2).
    /// </summary>
    public const int CREDENTIAL_HEAD_LENGTH = 10;

    private const int RSA_KEY_SIZE = 2048;
    private const int AES_KEY_SIZE = 32;
    private const int AES_IV_SIZE = 16;
    private const int PBKDF2_ITERATIONS = 10000;
    private const int PBKDF2_HASH_SIZE = 32;
    private static readonly byte[] _SaltPrefix = Encoding.ASCII.GetBytes("aquaUser");

    #endregion

    private static readonly object _KeyLock = new object();
    private static RSACryptoServiceProvider _Rsa;

    #region Key pair

    private static RSACryptoServiceProvider Rsa
    {
      get
      {
        lock (_KeyLock)
        {
          if (_Rsa == null)
          {
            var parameters = new CspParameters { KeyContainerName = KEY_CONTAINER_NAME };
            _Rsa = new RSACryptoServiceProvider(RSA_KEY_SIZE, parameters) { PersistKeyInCsp = true };
            _Log.Info("Credential key pair loaded (" + _Rsa.KeySize + " bit)");
          }
          return _Rsa;
        }
      }
    }

    /// <summary>
    /// The public part of the server's key pair (RSA key XML), for clients to encrypt credentials
    /// with.
    /// </summary>
    public static string GetPublicKeyXml()
    {
      lock (_KeyLock)
      {
        return Rsa.ToXmlString(false);
      }
    }

    #endregion

    #region Encryption

    /// <summary>
    /// Encrypts with the server's public key. Only the server's private key decrypts the result.
    /// </summary>
    public static byte[] encryptPublic(byte[] _plain)
    {
      lock (_KeyLock)
      {
        return EncryptionContainer.Encrypt(Rsa, _plain);
      }
    }

    /// <summary>
    /// Decrypts what <see cref="encryptPublic"/> (or a client holding the public key) encrypted.
    /// Anything else throws CryptographicException.
    /// </summary>
    public static byte[] decryptPublic(byte[] _encrypted)
    {
      if (_encrypted == null || _encrypted.Length < 4)
        throw new CryptographicException("Encrypted value is missing or too short.");

      int wrappedLength = getIntFromBytes(_encrypted);
      if (wrappedLength <= 0 || wrappedLength > _encrypted.Length - 4)
        throw new CryptographicException("Encrypted value is malformed.");

      byte[] wrappedKey = new byte[wrappedLength];
      Array.Copy(_encrypted, 4, wrappedKey, 0, wrappedLength);

      byte[] keyAndIv;
      lock (_KeyLock)
      {
        keyAndIv = Rsa.Decrypt(wrappedKey, true);
      }
      if (keyAndIv.Length != AES_KEY_SIZE + AES_IV_SIZE)
        throw new CryptographicException("Encrypted value is malformed.");

      using (var aes = Aes.Create())
      {
        aes.KeySize = AES_KEY_SIZE * 8;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        byte[] key = new byte[AES_KEY_SIZE];
        byte[] iv = new byte[AES_IV_SIZE];
        Array.Copy(keyAndIv, 0, key, 0, AES_KEY_SIZE);
        Array.Copy(keyAndIv, AES_KEY_SIZE, iv, 0, AES_IV_SIZE);
        aes.Key = key;
        aes.IV = iv;

        int offset = 4 + wrappedLength;
        using (var decryptor = aes.CreateDecryptor())
        {
          return decryptor.TransformFinalBlock(_encrypted, offset, _encrypted.Length - offset);
        }
      }
    }

    #endregion

    #region Stored credentials

    /// <summary>
    /// The form a password is stored and compared in: PBKDF2 (HMAC-SHA1, 10000 rounds) of the
    /// UTF-16 text after the 10-byte head, salted with the user id, as Base64. Equal text and user
    /// give an equal result whatever the head holds.
    /// </summary>
    public static string getDbCredentialFormat(byte[] _plainCredential, int _userId)
    {
      if (_plainCredential == null)
        throw new ArgumentNullException("_plainCredential");

      int length = Math.Max(0, _plainCredential.Length - CREDENTIAL_HEAD_LENGTH);
      byte[] secret = new byte[length];
      if (length > 0)
        Array.Copy(_plainCredential, CREDENTIAL_HEAD_LENGTH, secret, 0, length);

      byte[] salt = new byte[_SaltPrefix.Length + 4];
      Array.Copy(_SaltPrefix, 0, salt, 0, _SaltPrefix.Length);
      Array.Copy(getBytesFromInt(_userId), 0, salt, _SaltPrefix.Length, 4);

      using (var pbkdf2 = new Rfc2898DeriveBytes(secret, salt, PBKDF2_ITERATIONS))
      {
        return Convert.ToBase64String(pbkdf2.GetBytes(PBKDF2_HASH_SIZE));
      }
    }

    /// <summary>
    /// The text of a plain credential (UTF-16 after the 10-byte head).
    /// </summary>
    public static string GetPasswordAsString(byte[] _plainCredential)
    {
      if (_plainCredential == null || _plainCredential.Length <= CREDENTIAL_HEAD_LENGTH)
        return string.Empty;
      return Encoding.Unicode.GetString(_plainCredential, CREDENTIAL_HEAD_LENGTH, _plainCredential.Length - CREDENTIAL_HEAD_LENGTH);
    }

    #endregion

    #region Byte conversion (little endian, as the client writes them)

    public static byte[] getBytesFromLong(long _value)
    {
      byte[] bytes = BitConverter.GetBytes(_value);
      if (!BitConverter.IsLittleEndian)
        Array.Reverse(bytes);
      return bytes;
    }

    public static long getLongFromBytes(byte[] _bytes)
    {
      if (_bytes == null || _bytes.Length < 8)
        throw new ArgumentException("At least 8 bytes are needed for a long value.", "_bytes");
      byte[] value = new byte[8];
      Array.Copy(_bytes, 0, value, 0, 8);
      if (!BitConverter.IsLittleEndian)
        Array.Reverse(value);
      return BitConverter.ToInt64(value, 0);
    }

    public static byte[] getBytesFromInt(int _value)
    {
      byte[] bytes = BitConverter.GetBytes(_value);
      if (!BitConverter.IsLittleEndian)
        Array.Reverse(bytes);
      return bytes;
    }

    public static int getIntFromBytes(byte[] _bytes)
    {
      if (_bytes == null || _bytes.Length < 4)
        throw new ArgumentException("At least 4 bytes are needed for an int value.", "_bytes");
      byte[] value = new byte[4];
      Array.Copy(_bytes, 0, value, 0, 4);
      if (!BitConverter.IsLittleEndian)
        Array.Reverse(value);
      return BitConverter.ToInt32(value, 0);
    }

    #endregion
  }
}
