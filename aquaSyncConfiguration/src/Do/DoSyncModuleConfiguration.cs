/*
 * Wraps a sync module configuration for editing: property setters write straight through to the
 * wrapped object and raise change notifications, so GetSyncModuleConfiguration hands back the
 * edited state with no separate save step. A Jira-specific configuration is attached only when the
 * module type name is "Jira Soap" or "Jira Rest". Update builds it from existing ConfigurationXml,
 * and InitializeNewSpecificConfig builds an empty one when there is none. Changes to ProjectId,
 * FolderId and InvalidPath also raise a "Path" notification.
 */
using System;
using aqua;
using aqua.Dto;
using aqua.Dto.Sync;
using aquaSyncConfiguration.Do.Jira;
using aquaSyncConfiguration.ManagerClasses;

namespace aquaSyncConfiguration.Do
{
    public class DoSyncModuleConfiguration : DoBase
    {
        /// <summary>
        /// Every property except AquaProjectName, InvalidPath and SpecificConfiguration reads and
        /// writes this object directly.
        /// </summary>
        SyncModuleConfiguration _SyncModuleConfiguration;
        /// <summary>
        /// Stays null unless the module type is one of the two Jira names and Update or
        /// InitializeNewSpecificConfig builds it; the public setter can also replace it.
        /// </summary>
        IDoSpecificConfiguration _SpecificConfiguration;
        /// <summary>
        /// Held only by this wrapper and never written into the wrapped configuration, and its
        /// setter raises no notification.
        /// </summary>
        private string _AquaProjectName;
        /// <summary>
        /// Also held only here, but unlike AquaProjectName its setter notifies listeners.
        /// </summary>
        private bool _InvalidPath;

        public DoSyncModuleConfiguration(SyncModuleConfiguration _syncModuleConfiguration)
        {
            // With ConfigurationXml null no specific configuration is built here, so
            // SpecificConfiguration stays null until InitializeNewSpecificConfig runs.
            Update(_syncModuleConfiguration);
        }

        public DoSyncModuleConfiguration()
        {
            // Defaults for a new sync are inactive, interval 30 and the first type in the manager
            // singleton's list, which must hold at least one entry or the index throws.
            _SyncModuleConfiguration = new SyncModuleConfiguration();
            _SyncModuleConfiguration.Active = false;
            _SyncModuleConfiguration.Name = "New Sync";
            _SyncModuleConfiguration.SyncInterval = 30;
            _SyncModuleConfiguration.SyncModuleType = SyncSyncManager.GetInstance().SyncModuleTypes[0];
        }

        public void Update(SyncModuleConfiguration _syncModuleConfiguration)
        {
            this._SyncModuleConfiguration = _syncModuleConfiguration;
            if (_syncModuleConfiguration.ConfigurationXml != null)
            {
                // The name match is exact and case-sensitive; any other type leaves
                // _SpecificConfiguration as it was.
                if (_syncModuleConfiguration.SyncModuleType.Name == "Jira Soap" || _syncModuleConfiguration.SyncModuleType.Name == "Jira Rest")
                {
                    _SpecificConfiguration = new DoJiraConfiguration(_syncModuleConfiguration.ConfigurationXml);
                }
            }
        }

        public void InitializeNewSpecificConfig()
        {
            // Does nothing once XML is present, because Update builds the specific configuration
            // from that XML.
            if (this._SyncModuleConfiguration.ConfigurationXml == null)
            {
                if (_SyncModuleConfiguration.SyncModuleType.Name == "Jira Soap" || _SyncModuleConfiguration.SyncModuleType.Name == "Jira Rest")
                {
                    _SpecificConfiguration = new DoJiraConfiguration();
                }
            }
        }


        public int Id
        {
            get { return _SyncModuleConfiguration.Id; }
        }

        public int Version
        {
            get { return _SyncModuleConfiguration.Version; }
        }

        public int CustomerId
        {
            get { return _SyncModuleConfiguration.CustomerId; }
        }

        public int? ProjectId
        {
            get { return _SyncModuleConfiguration.ProjectId; }
            // Also raises "Path" so bindings on it refresh when the project changes.
            set { _SyncModuleConfiguration.ProjectId = value; OnPropertyChanged("ProjectId"); OnPropertyChanged("Path"); }
        }

        public String AquaProjectName
        {
            get { return _AquaProjectName; }
            set { _AquaProjectName = value; }
        }

        public int FolderId
        {
            get { return _SyncModuleConfiguration.FolderId; }
            set { _SyncModuleConfiguration.FolderId = value; OnPropertyChanged("FolderId"); OnPropertyChanged("Path"); }
        }

        public bool InvalidPath
        {
            get { return _InvalidPath; }
            set { _InvalidPath = value; OnPropertyChanged("InvalidPath"); OnPropertyChanged("Path"); }
        }

        public SyncModuleType SyncModuleType
        {
            get { return _SyncModuleConfiguration.SyncModuleType; }
            // Raises no notification and does not rebuild SpecificConfiguration;
            // InitializeNewSpecificConfig does that only while ConfigurationXml is null.
            set { this._SyncModuleConfiguration.SyncModuleType = value; }
        }

        public SyncItemStatus Status
        {
            get { return _SyncModuleConfiguration.Status; }
        }

        public String Name
        {
            get { return _SyncModuleConfiguration.Name; }
            set { _SyncModuleConfiguration.Name = value; OnPropertyChanged("Name"); }
        }

        public int SyncInterval
        {
            get { return _SyncModuleConfiguration.SyncInterval; }
            set { _SyncModuleConfiguration.SyncInterval = value; OnPropertyChanged("SyncInterval"); }
        }
        public bool Active
        {
            get { return _SyncModuleConfiguration.Active; }
            set { _SyncModuleConfiguration.Active = value; OnPropertyChanged("Active"); }
        }

        public IDoSpecificConfiguration SpecificConfiguration
        {
            get { return _SpecificConfiguration; }
            set { _SpecificConfiguration = value; }
        }

        /// <summary>
        /// Returns the same instance the properties write to, so it already holds every edit made
        /// through this wrapper.
        /// </summary>
        internal SyncModuleConfiguration GetSyncModuleConfiguration()
        {
            return this._SyncModuleConfiguration;
        }
    }
}
