/*
 * Reads server-wide settings from the application's appSettings into static fields once and hands
 * them out as AquaServerDescriptor objects. Each configurable field carries a ConfigNameAttribute
 * naming its appSettings key; the private constructor walks those fields by reflection and
 * overwrites a default only when the key is present and its value parses. The single instance is
 * built by a static initializer, so all reading happens once, on first use of the type.
 * GetServerDescriptor then copies the current static values into a new DTO on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.DataAccess.Util;
using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Marks a static field of ServerDescriptorManager with the appSettings key that InitFromConfig
    /// reads into it; fields without this attribute, such as _ServerTimeZone, are never taken from
    /// config.
    /// </summary>
    class ConfigNameAttribute : System.Attribute
    {
        public ConfigNameAttribute(string configName) { this.ConfigName = configName; }
        public string ConfigName { get; private set; }
    }

    /// <summary>
    /// Singleton class for the aqua server.
    /// Returns ServerDescriptor objects containing settable properties of the aqua server eg. MaximumAllowedAttachmentSizeInBytes.
    /// All (global) settable properties must then be listed in the ServerDescriptor DTO to be exposed to the aqua desktop.
    /// </summary>
    public sealed class ServerDescriptorManager : IServerDescriptorManager
    {
        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ServerDescriptorManager));
        public static ServerDescriptorManager Instance { get { return _Instance; } }

        #region ConfigurableFields
        [ConfigName("ServerIdentity")]
        static string _ServerIdentity = "aqua-unidentified";
        [ConfigName("ShowDisclaimerOnLogin")]
        static bool _ShowDisclaimerOnLogin = false;
        [ConfigName("IsEnterpriseModeOn")]
        static bool _IsEnterpriseModeOn = false;
        [ConfigName("MaximumAllowedAttachmentSizeInBytes")]
        static int  _MaximumAllowedAttachmentSizeInBytes = 10485760;
        [ConfigName("MaximumAllowedAttachmentSizeForUploadUrlInBytes")]
        static long  _MaximumAllowedAttachmentSizeForUploadUrlInBytes = 0;
        [ConfigName("MaximumAllowedImageInRTFSizeInBytes")]
        static int _MaximumAllowedImageInRTFSizeInBytes = 1048576;
        [ConfigName("MaximumAllowedQTPScriptFileSizeInBytes")]
        static int _MaximumAllowedQTPScriptFileSizeInBytes = 20971520;
        [ConfigName("MaximumAllowedScriptAttachmentSizeInBytes")]
        static int _MaximumAllowedScriptAttachmentSizeInBytes = 10485760; // 10 MB
        [ConfigName("MaximumAllowedOverallScriptAttachmentSizeInBytes")]
        static int _MaximumAllowedOverallScriptAttachmentSizeInBytes = 52428800; // 50 MB
        [ConfigName("NumberOfElementsInTestCaseExecutionHistory")]
        static int _NumberOfElementsInTestCaseExecutionHistory = 10;
        [ConfigName("NumberOfElementsInTestJobExecutionHistory")]
        static int _NumberOfElementsInTestJobExecutionHistory = 10;
        [ConfigName("MaximumAllowedNumberOfItemsInOneUpdate")]
        static int _MaximumAllowedNumberOfItemsInOneUpdate = 100;
        [ConfigName("NumberOfItemsInOneUpdateWarningLevel")]
        static int _NumberOfItemsInOneUpdateWarningLevel = 20;
        [ConfigName("EnableStopWatchForManualExecutions")]
        static bool _EnableStopWatchForManualExecutions = true;
        [ConfigName("MaximumNumberOfTestJobsInTestScenario")]
        static int _MaximumNumberOfTestJobsInTestScenario = 2000;
        [ConfigName("MaximumNumberOfProjects")]
        static int _MaximumNumberOfProjects = 1000;
        static TimeZoneInfo _ServerTimeZone = TimeZoneInfo.Local;
        [ConfigName("SingleSignOn")]
        static bool _SingleSignOn = false;
        [ConfigName("ForcedLogout")]
        static bool _ForcedLogout = false;
        [ConfigName("EverybodyCanCreateProjects")]
        static bool _EverybodyCanCreateProjects = false;
        [ConfigName("OceanModeOn")]
        static bool _OceanModeOn = false;
        [ConfigName("AllowedAttachmentFileExtensions")]
        static string _AllowedAttachmentFileExtensions = "";
        [ConfigName("AllowedExecutableUpload")]
        static bool _AllowedExecutableUpload = false;
        /// <summary>
        /// Only accepted from config as a four-part version string, and stays null when the key is
        /// absent or malformed.
        /// </summary>
        [ConfigName("CompatibleAgentsFromVersion")]
        static string _CompatibleAgentsFromVersion = null;
        [ConfigName("CompatibleDesktopFromVersion")]
        static string _CompatibleDesktopFromVersion = null;
        [ConfigName("SoftDbVersionCheck")]
        static bool _SoftDbVersionCheck = false;
        [ConfigName("AllowInternalUserAuthentication")]
        static bool _AllowInternalUserAuthentication = true;
        #endregion ConfigurableFields

        /// <summary>
        /// Static field initializers run in textual order, so this must stay below the configurable
        /// fields: they receive their defaults first and the constructor then overwrites them.
        /// Declared above them, the later initializers would reset the configured values to their
        /// defaults.
        /// </summary>
        private static readonly ServerDescriptorManager _Instance = new ServerDescriptorManager();

        ServerDescriptorManager()
        {
            // Reads every attributed field before the two adjustments below, so both see the
            // configured values.
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            InitFromConfig(appSettings);

            // Config file may contain value for max. number of elements in an SQL IN-Clause.
            // This is 1000 in MS SQL/Oracle default. Setting it as additional parameter here because it is file configuration only 
            // and it should be used by aquaDataAccess. 
            // Due to this it is not added to Database nor to aqua Desktop.
            if (ConfigurationManager.AppSettings["InternalMaxElementsCountInClause"] != null)
                try
                {
                    SafeInClauseWrapper.DefaultMaxElementCountInClause = System.Int32.Parse(appSettings["InternalMaxElementsCountInClause"]);
                }
                catch (System.Exception)
                {
                    _Log.InfoFormat(logMessage, "InternalMaxElementsCountInClause");
                }

            // Runs after InitFromConfig, so the fallback uses the configured attachment limit. For
            // example, with MaximumAllowedAttachmentSizeInBytes set to 5000 and no upload URL key,
            // both limits become 5000.
            if (_MaximumAllowedAttachmentSizeForUploadUrlInBytes == 0)
            {
                _MaximumAllowedAttachmentSizeForUploadUrlInBytes = _MaximumAllowedAttachmentSizeInBytes;
            }
        }

        /// <summary>
        /// Retrieves current SeverDescriptor used by the manager to init params like valid filesize for uploaded attachments.
        /// All settable properties of the aqua server must be specified to be included in this descriptor and be made knows to the aqua desktop.
        /// </summary>
        /// <returns>current serverDescriptor object</returns>
        public AquaServerDescriptor GetServerDescriptor()
        {
            // Builds a new descriptor on every call, with a fresh empty connector list and the
            // public key fetched from aquaCrypto each time, so callers cannot change the manager's
            // state through the returned object.
            return new AquaServerDescriptor
            {
                ServerIdentity = _ServerIdentity,
                EnabledExternalProjectConnectors = new List<ProjectType>(),
                ShowDisclaimerOnLogin = _ShowDisclaimerOnLogin,
                IsEnterpriseModeOn = _IsEnterpriseModeOn,
                MaximumAllowedAttachmentSizeInBytes = _MaximumAllowedAttachmentSizeInBytes,
                MaximumAllowedImageInRTFSizeInBytes = _MaximumAllowedImageInRTFSizeInBytes,
                MaximumAllowedQTPScriptFileSizeInBytes = _MaximumAllowedQTPScriptFileSizeInBytes,
                MaximumAllowedScriptAttachmentSizeInBytes = _MaximumAllowedScriptAttachmentSizeInBytes,
                MaximumAllowedAttachmentSizeForUploadUrlInBytes = _MaximumAllowedAttachmentSizeForUploadUrlInBytes,
                MaximumAllowedOverallScriptAttachmentSizeInBytes = _MaximumAllowedOverallScriptAttachmentSizeInBytes,
                NumberOfElementsInTestCaseExecutionHistory = _NumberOfElementsInTestCaseExecutionHistory,
                NumberOfElementsInTestJobExecutionHistory = _NumberOfElementsInTestJobExecutionHistory,
                MaximumAllowedNumberOfItemsInOneUpdate = _MaximumAllowedNumberOfItemsInOneUpdate,
                NumberOfItemsInOneUpdateWarningLevel = _NumberOfItemsInOneUpdateWarningLevel,
                EnableStopWatchForManualExecutions = _EnableStopWatchForManualExecutions,
                MaximumNumberOfTestJobsInTestScenario = _MaximumNumberOfTestJobsInTestScenario,
                MaximumNumberOfProjects = _MaximumNumberOfProjects,
                ServerTimeZone = _ServerTimeZone,
                SingleSignOn = _SingleSignOn,
                ForcedLogout = _ForcedLogout,
                EverybodyCanCreateProjects = _EverybodyCanCreateProjects,
                OceanModeOn = _OceanModeOn,
                AllowedAttachmentFileExtensions = _AllowedAttachmentFileExtensions,
                AllowedExecutableUpload = _AllowedExecutableUpload,
                CompatibleAgentsFromVersion = _CompatibleAgentsFromVersion,
                CompatibleDesktopFromVersion = _CompatibleDesktopFromVersion,
                SoftDbVersionCheck = _SoftDbVersionCheck,
                AllowInternalUserAuthentication = _AllowInternalUserAuthentication,
                CredentialPublicKey = aquaCrypto.GetPublicKeyXml()
            };
        }

        private const string compatibleAgentsFromVersion = "CompatibleAgentsFromVersion";
        private const string compatibleDesktopFromVersion = "CompatibleDesktopFromVersion";
        /// <summary>
        /// Format string with one placeholder for the config key; used whenever a present value
        /// cannot be applied.
        /// </summary>
        private const string logMessage = "Config file has an wrong value for key: {0}. This will be ignored.";


        /// <summary>
        /// Also asks for instance fields, but only the static fields carry ConfigNameAttribute,
        /// which matters because ParseConfigValue writes with a null target. A field with several
        /// such attributes would be parsed once per attribute.
        /// </summary>
        private void InitFromConfig(NameValueCollection configSettings)
        {
            var fields = typeof(ServerDescriptorManager).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            foreach (var field in fields)
            {
                foreach(var attribute in field.GetCustomAttributes(true))
                {
                    var configNameAttribute = attribute as ConfigNameAttribute;
                    if (configNameAttribute != null)
                    {
                        ParseConfigValue(configSettings, field, configNameAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the field's default in place when the key is missing; when the value fails to
        /// parse, it logs the key and keeps the earlier value.
        /// </summary>
        private void ParseConfigValue(NameValueCollection configSettings, FieldInfo field, ConfigNameAttribute config)
        {
            var configValue = configSettings[config.ConfigName];
            bool valueParsed;
            if (configValue == null) return;

            try
            {

                // The two version keys are matched by name before the type checks, so they get the
                // stricter version validation instead of being copied like plain strings.
                if (config.ConfigName == compatibleAgentsFromVersion || config.ConfigName == compatibleDesktopFromVersion)
                {
                    Version configedVersion;
                    valueParsed = Version.TryParse(configValue, out configedVersion) && configValue.Split('.').Length == 4;

                    if (valueParsed)
                    {
                        field.SetValue(null, configValue);
                    }
                    else
                    {
                        // Routes the rejection into the catch below so it is logged the same way
                        // as any other parse failure.
                        throw new Exception();
                    }
                }

                else if (field.FieldType == typeof(int))
                {
                    // Throws on non-numeric text or values outside the int range, such as
                    // "3000000000"; the catch then keeps the default.
                    field.SetValue(null, int.Parse(configValue));
                }
                else if (field.FieldType == typeof(long))
                {
                    field.SetValue(null, long.Parse(configValue));
                }
                else if (field.FieldType == typeof(string))
                {
                    // An empty value is stored as is, unlike numeric or bool fields, where it
                    // fails to parse.
                    field.SetValue(null, configValue);
                }
                else if (field.FieldType == typeof(bool))
                {
                    // bool.Parse accepts "true" or "false" in any letter case and surrounding
                    // whitespace; "1" or "yes" throw and are ignored.
                    field.SetValue(null, bool.Parse(configValue));
                }
            }
            catch (Exception)
            {
                _Log.InfoFormat(logMessage, config.ConfigName);
            }
        }
    }
}
