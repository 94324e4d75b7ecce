/*
 * Enumerations for sync settings and per-item state: which items are synced, which way a field
 * flows, how dictionary fields are mapped, each item's sync status and the kind of sync operation.
 */
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.Private;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.SyncJira.Rest;
using aqua.Utils;
using log4net;
using System;

namespace aqua.SyncJira.Configuration
{
    /// <summary>
    /// No values are assigned, so the first member of this and the next two enums is 0 and is the
    /// value of a default instance.
    /// </summary>
    public enum JiraSyncType
    {
        Full,
        OnlyCreatedInJira,
        OnlyCreatedInAqua
    }

    public enum JiraFieldSyncDirection
    {
        Bidirectional,
        ToJiraOnly,
        ToAquaOnly
    }

    public enum JiraDictionaryType
    {
        Default,
        Version,
        ImplicitMapping,
        AutoMapNewValues,
        AutoMapAndCreateNewValues
    }
}

namespace aqua.SyncJira.Common
{
    public enum JiraSyncItemStatus
    {
        Ok,
        FailedPullObjectLocked,
        FailedPullNoRetry,
        FailedPushObjectLocked,
        FailedPushNoRetry,
        FailedAutoMergeObjectLocked,
        FailedAutoMergeNoRetry,
        ForceMerge,
        ForceMergeFailed,
        /// <summary>
        /// A forced merge that failed; the same stored value as <see cref="ForceMergeFailed"/>.
        /// </summary>
        FailedManualMergeNoRetry = ForceMergeFailed,
        /// <summary>
        /// Set to 100 so it stays apart from the statuses above, which run from Ok at 0 to
        /// ForceMergeFailed at 8.
        /// </summary>
        Archived = 100
    }

    public enum JiraSyncItemOperation
    {
        Push,
        Pull,
        ForcedMerge,
        AutoMerge
    }
}
