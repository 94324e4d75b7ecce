/*
 * Reads signed license packs from zipped license files or streams, and converts license packs to
 * and from JSON. A read opens the archive and takes the bytes of its license.json and license.sig
 * entries. It checks the signature over the JSON bytes with the given RSA key, and only then
 * deserializes the JSON, upgrading each AquaLicense it contains. Both public Try methods share one
 * private core, and every failure is logged and reported as false with a null licensePack.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

using aqua.BusinessLogic.ServerSide.Objects.Licensing;

using log4net;


namespace aqua.BusinessLogic.ServerSide.Util
{
  public class LicenseHelper : ILicenseHelper
  {
    public LicenseHelper(IFileSystem fileSystem)
    {
      _fileSystem = fileSystem;
    }


    public const string ZIPLICENSEEXTENSION = "licz";


    /// <summary>
    /// Writes the pack as DataContract JSON, the format DeserializeLicensePack reads back.
    /// </summary>
    public static byte[] SerializeLicensePack(LicensePack _licensePack)
    {
      using var stream = new MemoryStream();
      var jsonSerializer = new DataContractJsonSerializer(typeof(LicensePack));
      jsonSerializer.WriteObject(stream, _licensePack);
      return stream.ToArray();
    }

    public static LicensePack DeserializeLicensePack(byte[] _bytes)
    {
      using var stream = new MemoryStream(_bytes);

      var jsonSerializer = new DataContractJsonSerializer(typeof(LicensePack));
      // If ReadObject gives null or another type, the method returns null instead of throwing.
      if (jsonSerializer.ReadObject(stream) is not LicensePack licensePack)
      {
        return null;
      }

      // Each AquaLicense is upgraded in place after reading; other license types are left as read.
      foreach (var license in licensePack.Licenses)
      {
        if (license is AquaLicense aquaLicense)
        {
          aquaLicense.AutoUpgrade();
        }
      }

      return licensePack;
    }

    public bool TryReadLicensePackAndCheckSignature(string _path, out LicensePack licensePack, RSA rsa)
    {
      try
      {
        using Stream stream = _fileSystem.File.OpenRead(_path);
        // The file stream is disposed after the core returns; open failures such as a missing file
        // land in the catch below.
        return tryReadLicensePackAndCheckSignature(stream, _path, out licensePack, rsa);
      }
      catch (Exception ex)
      {
        licensePack = null;
        _Log.Error("Exception while processing license file " + _path, ex);
        return false;
      }
    }

    public bool TryReadLicensePackAndCheckSignature(Stream _stream, out LicensePack licensePack, RSA rsa)
    {
      // A null path makes every log message use the stream wording.
      return tryReadLicensePackAndCheckSignature(_stream, null, out licensePack, rsa);
    }


    private bool tryReadLicensePackAndCheckSignature(
      Stream _stream, string _path, out LicensePack licensePack, RSA rsa)
    {
      licensePack = null;
      // ZipArchive built without leaveOpen closes _stream when disposed, including a caller's
      // stream in the stream overload; non-zip data makes the constructor throw
      // InvalidDataException, which is reported below as corruption.
      try
      {
        using ZipArchive archive = new(_stream);
        // The signature is checked against the exact JSON bytes taken from the archive, so both
        // entries must be present.
        if (!TryGetEntryContent(archive, "license.json", out byte[] bytes))
        {
          string msg = string.IsNullOrEmpty(_path)
            ? "Error in license stream. Cannot find the license."
            : "Error in license file {0}. Cannot find the license.";
          _Log.WarnFormat(msg, _path);
          return false;
        }

        if (!TryGetEntryContent(archive, "license.sig", out byte[] signature))
        {
          string msg = string.IsNullOrEmpty(_path)
            ? "Error in license stream. Cannot find the signature."
            : "Error in license file {0}. Cannot find the signature.";
          _Log.WarnFormat(msg, _path);
          return false;
        }

        // Verify the hash of our file against the RSA signature
        if (!rsa.VerifyData(bytes, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
        {
          string msg = string.IsNullOrEmpty(_path)
            ? "Error in license stream. Signature is invalid."
            : "Error in license file {0}. Signature is invalid.";
          _Log.WarnFormat(msg, _path);
          return false;
        }

        licensePack = DeserializeLicensePack(bytes);
        if (licensePack == null)
        {
          string msg = string.IsNullOrEmpty(_path)
            ? "Error in license stream. Cannot deserialize the license."
            : "Error in license file {0}. Cannot deserialize the license.";
          _Log.WarnFormat(msg, _path);
          return false;
        }

        return true;
      }
      catch (Exception ex) when (ex is InvalidDataException or SerializationException)
      {
        // InvalidDataException from the zip layer and SerializationException from the JSON reader
        // count as a corrupted license and are logged as warnings; any other exception is logged
        // as an error.
        string msg = string.IsNullOrEmpty(_path)
          ? "The license stream is corrupted"
          : "The license file " + _path + " is corrupted";
        _Log.Warn(msg, ex);
        return false;
      }
      catch (Exception ex)
      {
        string msg = string.IsNullOrEmpty(_path)
          ? "Exception while processing license stream"
          : "Exception while processing license file " + _path;
        _Log.Error(msg, ex);
        return false;
      }
    }
    
    
    /// <summary>
    /// Returns false only when the entry is missing; an existing but empty entry yields true with
    /// an empty array.
    /// </summary>
    private static bool TryGetEntryContent(ZipArchive archive, string entryName, out byte[] bytes)
    {
      bytes = null;

      ZipArchiveEntry jsonEntry = archive.GetEntry(entryName);
      if (jsonEntry == null)
      {
        return false;
      }

      using MemoryStream memstream = new();
      using Stream entryStream = jsonEntry.Open();
      entryStream.CopyTo(memstream);
      bytes = memstream.ToArray();
      return true;
    }

    
    private readonly IFileSystem _fileSystem;

    private static readonly ILog _Log =
      log4net.LogManager.GetLogger(typeof(LicenseHelper));
  }
}
