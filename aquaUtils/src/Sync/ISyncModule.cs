using System.Collections.Generic;
using aqua.Dto.Sync;
using aqua.Utils.DataSynchronization.Configuration;

namespace aqua.Sync
{
    /// <summary>
    /// A synchronization module (e.g. the Jira module) that the server loads by the type name of its
    /// SyncModuleType and runs periodically. It needs a public parameterless constructor.
    /// Lives in aquaUtils (not aqua) because it takes the legacy <see cref="SynchronizationModuleConfiguration"/>.
    /// </summary>
    public interface ISyncModule
    {
        /// <summary>
        /// Prepares the module for the given configuration; called once before <see cref="Sync"/>.
        /// </summary>
        void Init(SyncModuleConfiguration _configuration);

        /// <summary>
        /// Runs one synchronization cycle.
        /// </summary>
        void Sync();

        /// <summary>
        /// Compares a changed configuration XML with the stored one and returns one error message per setting that
        /// must not change (because existing sync items depend on it); empty if the update is allowed.
        /// </summary>
        IList<string> CheckXmlForUpdate(string _oldXml, string _newXml);

        /// <summary>
        /// Converts a synchronization module of the old configuration file into a stored configuration of this module.
        /// </summary>
        void ConvertAndSaveLegacyConfig(SynchronizationModuleConfiguration _oldConfiguration);
    }
}
