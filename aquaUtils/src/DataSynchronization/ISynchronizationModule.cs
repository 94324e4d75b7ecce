/*
 * Contract for a module that synchronizes items with a remote system. It covers preparation and
 * initialization that collect error notifications, finding remote items changed since a marker,
 * and pulling or pushing single items. It also covers per-item locks and forced or automatic
 * merges of failed synchronizations in a given direction.
 */
using System;
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.DataSynchronization;
using aqua.Dto.Notification;
using aqua.Utils.DataSynchronization.Configuration;

namespace aqua.Utils.DataSynchronization
{
    /// <summary>
    /// Remote ids are strings, matching the id PullRemoteItem takes.
    /// </summary>
    public interface IRemoteItemId
    {
        String GetId();
    }

    public interface ISynchronizationModule
    {
        void Prepare(List<Notification> _errorNotifications);

        bool Init(SynchronizationModuleConfiguration _config, List<Notification> _errorNotifications);

        void Cleanup();

        void InitWithoutSession();

        /// <summary>
        /// The marker is passed by ref so the module can hand back an updated value.
        /// </summary>
        IList<IRemoteItemId> FindChangedRemoteItems(ref DateTime? _lastSynchronizationMarker);

        void PullRemoteItem(String _id, out int? _localDefectId);

        void PushLocalItem(int _id, DateTime? _localSynchronizationMarker);

        void AcquireItemLock(int _id);

        void ReleaseItemLock(int _id);

        void ForcedMerge(string _objectId, FailedSynchronizationDirection _direction, out int? _aquaId,
            out string _jiraId);

        void AutoMerge(string _objectId, FailedSynchronizationDirection _direction, out int? _aquaId,
            out string _jiraId);

        int LocalProjectId { get; }

        int LocalFolderId { get; }

        User LocalUser { get; }
    }
}
