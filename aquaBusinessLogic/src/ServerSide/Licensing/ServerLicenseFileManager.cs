/*
 * Keeps an in-memory index of signed license packs per customer account, loaded from the .licz
 * files in the server's licenses directory and also from a stream. Each pack is checked against an
 * RSA public key chosen in the constructor before its licenses are used. ReadLicenses rescans only
 * when a file is new or newer than the last scan, then rebuilds the whole index through
 * RebuildInfos, which drops duplicate unique ids and tracks a last-change time per customer.
 * Updates run under one lock and replace the dictionary as a whole, while GetLicenseFilesInfo
 * reads it and adds empty entries for unknown accounts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Security.Cryptography;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Services;
using Microsoft.Extensions.Logging;

namespace aqua.BusinessLogic.ServerSide.Licensing
{
    internal class ServerLicenseFileManager : IServerLicenseFileManager
    {
        private readonly IDateTimeService _dateTimeService;
        private readonly IFileSystem _fileSystem;
        private readonly ILicenseHelper _licenseHelper;
        private readonly IServerDirectoryHelper _serverDirectoryHelper;
        private readonly ILogger<ServerLicenseFileManager> _logger;

        /// <summary>
        /// Holds only the public key and is passed to every signature check.
        /// </summary>
        private readonly RSA _rsa;

        /// <summary>
        /// Maps a customer account to that customer's licenses, keyed by unique id, and the time
        /// they last changed; replaced as a whole on each rebuild.
        /// </summary>
        private ConcurrentDictionary<string, CustomerLicenseFilesInfo> _licenseFileInfos
            = new ConcurrentDictionary<string, CustomerLicenseFilesInfo>();

        /// <summary>
        /// Start time of the last scan that rebuilt the index; MinValue means no scan yet, so the
        /// first scan treats any file as changed.
        /// </summary>
        private DateTime _lastChangeAt = DateTime.MinValue;
        private ISet<string> _knownFileNames = new HashSet<string>();
        private readonly object _updateLock = new object();

        public ServerLicenseFileManager(
            IDateTimeService dateTimeService,
            IFileSystem fileSystem,
            ILicenseHelper licenseHelper,
            IServerDirectoryHelper serverDirectoryHelper,
            ILogger<ServerLicenseFileManager> logger)
        {
            _dateTimeService = dateTimeService;
            _fileSystem = fileSystem;
            _licenseHelper = licenseHelper;
            _serverDirectoryHelper = serverDirectoryHelper;
            _logger = logger;

            // Public component of the RSA keys
            string xmlPublicKey = "<RSAKeyValue>" +
                                  "<Modulus>" +
                                  "v1bPPlvRc/fylE9YfCCZk6MJzmmCSRxl3YN0uNIJsRT3dmZNv0UDCQMLGfMsA+h/x3eko5VOx0f0KV3W" +
                                  "YotNs/CfklQIPALj5+izzAXNlJakGzbe3tmhBuHmCWRh73UyO4thN666+bmKftZijWEPvyBAs82ffp38" +
                                  "pCUV1jB3x/0=" +
                                  "</Modulus>" +
                                  "<Exponent>AQAB</Exponent>" +
                                  "</RSAKeyValue>";

            bool testSigning;
            // When the EnableTesting app setting parses as true, a different public key is used; a
            // missing or unparsable value keeps the default.
            if (Boolean.TryParse(ConfigurationManager.AppSettings["EnableTesting"], out testSigning) && testSigning)
            {
                xmlPublicKey = "<RSAKeyValue>" +
                               "<Modulus>" +
                               "s2YxDP4iLq0qCHZE57dSQWzaJHgxfx1tqo0slptS6b0xuqoBXigZ2Jh0JdeVYv8NKNw9Cg7jikfKrMSr" +
                               "P4JAkL3P3FaM7XIEB3ivSgArmD9Jy0ycOa+D8PBCkfVTS6MAoXk+2F9ARtYnq+eaNt+2mp5rUGKqfA7d" +
                               "2Dth4jOkne0=" +
                               "</Modulus>" +
                               "<Exponent>AQAB</Exponent>" +
                               "</RSAKeyValue>";
            }


            _rsa = RSA.Create();
            _rsa.FromXmlString(xmlPublicKey);
        }

        public void ReadLicenses()
        {
            lock (_updateLock)
            {
                // Taken before the files are listed, so a file written during the scan is newer
                // than this stamp and triggers the next rescan.
                DateTime scanStartedAt = _dateTimeService.Now;
                IEnumerable<IFileInfo> licenseFiles = _fileSystem.DirectoryInfo.FromDirectoryName(_serverDirectoryHelper.LicensesDirectory).GetFiles()
                    .Where(f => f.Extension == ".licz");

                // A rebuild is needed when a file was written after the last scan's start or has a
                // name not seen last time; with no .licz files at all, nothing is rebuilt and the
                // old index stays.
                bool hasFileChangesSinceLastScan = licenseFiles.Any(f => f.LastWriteTime > _lastChangeAt || !_knownFileNames.Contains(f.Name));
                if (!hasFileChangesSinceLastScan)
                {
                    // No license file changes - nothing to do
                    return;
                }

                _logger.LogInformation("Changes to the license files detected. Rebuilding cache...");

                HashSet<string> handledFilenames = new HashSet<string>();
                List<License> licenses = new List<License>();

                foreach (IFileInfo licenseFile in licenseFiles)
                {
                    // Names are recorded even when the signature check fails, so an invalid file
                    // does not trigger a rescan until it is written again.
                    handledFilenames.Add(licenseFile.Name);

                    if (_licenseHelper.TryReadLicensePackAndCheckSignature(licenseFile.FullName, out LicensePack licensePack,
                                                                        _rsa))
                    {
                        licenses.AddRange(licensePack.Licenses);
                    }
                }

                // RebuildInfos runs before _lastChangeAt moves on, so it compares against the old
                // index, and new customers start from the previous scan time.
                _licenseFileInfos = RebuildInfos(scanStartedAt, licenses);
                _knownFileNames = handledFilenames;
                _lastChangeAt = scanStartedAt;

                _logger.LogInformation("The license file cache has been successfully rebuilt.");
            }
        }

        public void ApplyStreamLicense(Stream stream)
        {
            lock (_updateLock)
            {
                if (_licenseHelper.TryReadLicensePackAndCheckSignature(stream, out LicensePack licensePack, _rsa))
                {
                    // Merges the licenses already indexed with the stream's pack and rebuilds; the
                    // stream itself is not kept, so a later file-triggered rebuild in ReadLicenses
                    // works from the files alone.
                    List<License> licensesFromInfos = new List<License>();
                    foreach (CustomerLicenseFilesInfo info in _licenseFileInfos.Values)
                    {
                        ICollection<License> licenses = info.Licenses.Values;
                        if (licenses.Count > 0)
                        {
                            licensesFromInfos.AddRange(licenses);
                        }
                    }

                    licensesFromInfos.AddRange(licensePack.Licenses);

                    // Passing _lastChangeAt means licenses new from the stream stamp their
                    // customer with the last scan time, not the current time.
                    _licenseFileInfos = RebuildInfos(_lastChangeAt, licensesFromInfos);
                }
                else
                {
                    _logger.LogError("Could not apply stream license");
                    // An unreadable stream or a bad signature leaves the index unchanged and
                    // surfaces as an exception.
                    throw new InvalidOperationException("Could not apply stream license. Deserialize problem or signature is invalid.");
                }
            }
        }

        private ConcurrentDictionary<string, CustomerLicenseFilesInfo> RebuildInfos(DateTime scanStartedAt,
                                                                                    IList<License> licenses)
        {
            ConcurrentDictionary<string, CustomerLicenseFilesInfo> newLicenseFileInfos =
                new ConcurrentDictionary<string, CustomerLicenseFilesInfo>();

            foreach (License license in licenses)
            {
                // Reading the current index here also adds an empty entry for an unknown account
                // to the old dictionary, stamped with _lastChangeAt.
                CustomerLicenseFilesInfo existingInfo = GetLicenseFilesInfo(license.CustomerAccount);

                // A customer keeps its previous last-change time unless one of its licenses is
                // new; with existing licenses A and B, a scan finding A, B and C sets LastChange
                // to scanStartedAt, while finding only A leaves it unchanged.
                CustomerLicenseFilesInfo customerFilesInfo =
                    newLicenseFileInfos.GetOrAdd(license.CustomerAccount, _ =>
                        new CustomerLicenseFilesInfo
                        {
                            LastChange = existingInfo.LastChange
                        });

                // Within one rebuild, the first license met for a unique id is kept and later ones
                // are skipped.
                string uniqueId = license.SafeGetUniqueId();
                if (customerFilesInfo.Licenses.ContainsKey(uniqueId))
                {
                    _logger.LogInformation(
                        "Skipping license with ID {Id} (UniqueId: {UniqueId}). Same unique ID has already been processed.",
                        license.Id, license.UniqueId);
                    continue;
                }

                customerFilesInfo.Licenses.Add(uniqueId, license);

                if (!existingInfo.Licenses.ContainsKey(uniqueId))
                {
                    customerFilesInfo.LastChange = scanStartedAt;
                }
            }

            return newLicenseFileInfos;
        }

        public CustomerLicenseFilesInfo GetLicenseFilesInfo(string customerAccount)
        {
            // Unknown accounts get an empty entry stamped with the last scan time, and it is
            // stored, so repeated calls return the same instance until the next rebuild.
            return _licenseFileInfos.GetOrAdd(customerAccount, _ =>
                new CustomerLicenseFilesInfo
                {
                    LastChange = _lastChangeAt
                });
        }

        public void Initialize()
        {
            ReadLicenses();
        }

        /// <summary>
        /// Clearing the known names and the stamp makes the next ReadLicenses rebuild if any .licz
        /// file exists.
        /// </summary>
        public void Reset()
        {
            _licenseFileInfos.Clear();
            _knownFileNames = new HashSet<string>();
            _lastChangeAt = DateTime.MinValue;
        }
    }
}
