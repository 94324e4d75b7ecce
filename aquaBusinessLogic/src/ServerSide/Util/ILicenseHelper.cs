using System.IO;
using System.Security.Cryptography;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;

namespace aqua.BusinessLogic.ServerSide.Util
{
  /// <summary>
  /// Reads signed licence files (zip with license.json and license.sig).
  /// </summary>
  public interface ILicenseHelper
  {
    /// <summary>
    /// False when the file is no licence file or its signature does not verify with the key.
    /// </summary>
    bool TryReadLicensePackAndCheckSignature(string _path, out LicensePack licensePack, RSA rsa);

    bool TryReadLicensePackAndCheckSignature(Stream _stream, out LicensePack licensePack, RSA rsa);
  }
}
