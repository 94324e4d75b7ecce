/*
 * Server-wide settings held as plain virtual auto-properties with no logic, defaults or
 * validation. An instance that has not been populated carries the type defaults: false flags, zero
 * limits and null strings, list and time zone. Every member is virtual, like the other DTOs here,
 * so subclasses can override them.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto
{
    /// <summary>
    /// The settings of the server the clients need to know (limits, features, versions).
    /// </summary>
    [Serializable]
    public class AquaServerDescriptor
    {
        /// <summary>
        /// Never initialized here, so the list is null until something assigns it, and readers must
        /// allow for that.
        /// </summary>
        public virtual List<ProjectType> EnabledExternalProjectConnectors { get; set; }

        public virtual TimeZoneInfo ServerTimeZone { get; set; }

        public virtual bool AllowInternalUserAuthentication { get; set; }

        public virtual bool AllowedExecutableUpload { get; set; }

        public virtual bool EnableStopWatchForManualExecutions { get; set; }

        public virtual bool EverybodyCanCreateProjects { get; set; }

        public virtual bool ForcedLogout { get; set; }

        public virtual bool IsEnterpriseModeOn { get; set; }

        public virtual bool OceanModeOn { get; set; }

        public virtual bool ShowDisclaimerOnLogin { get; set; }

        public virtual bool SingleSignOn { get; set; }

        public virtual bool SoftDbVersionCheck { get; set; }

        public virtual int MaximumAllowedAttachmentSizeInBytes { get; set; }

        public virtual int MaximumAllowedImageInRTFSizeInBytes { get; set; }

        public virtual int MaximumAllowedNumberOfItemsInOneUpdate { get; set; }

        public virtual int MaximumAllowedOverallScriptAttachmentSizeInBytes { get; set; }

        public virtual int MaximumAllowedQTPScriptFileSizeInBytes { get; set; }

        public virtual int MaximumAllowedScriptAttachmentSizeInBytes { get; set; }

        public virtual int MaximumNumberOfProjects { get; set; }

        public virtual int MaximumNumberOfTestJobsInTestScenario { get; set; }

        public virtual int NumberOfElementsInTestCaseExecutionHistory { get; set; }

        public virtual int NumberOfElementsInTestJobExecutionHistory { get; set; }

        public virtual int NumberOfItemsInOneUpdateWarningLevel { get; set; }

        /// <summary>
        /// This is the only size limit typed as long. Upload-URL transfers can therefore get a
        /// limit above int.MaxValue (about 2 GB), which the int limits cannot hold.
        /// </summary>
        public virtual long MaximumAllowedAttachmentSizeForUploadUrlInBytes { get; set; }

        public virtual string AllowedAttachmentFileExtensions { get; set; }

        /// <summary>
        /// Version bounds are kept as strings, not as Version objects.
        /// </summary>
        public virtual string CompatibleAgentsFromVersion { get; set; }

        public virtual string CompatibleDesktopFromVersion { get; set; }

        public virtual string ServerIdentity { get; set; }

        /// <summary>
        /// The server's public RSA key (key XML) that clients encrypt credentials with
        /// (<see cref="Security.EncryptionContainer.UseServerKey"/>).
        /// </summary>
        public virtual string CredentialPublicKey { get; set; }
    }
}
