using System;
using System.Collections.Generic;

namespace aqua.Dto.Sync
{
    /// <summary>
    /// A kind of synchronization module; the server loads the module class named by
    /// <see cref="TypeDescriptor"/> (assembly-qualified type name).
    /// </summary>
    [Serializable]
    public class SyncModuleType
    {
        /// <summary>
        /// The module types the server knows without a configured row, by name.
        /// </summary>
        private static readonly Dictionary<string, string> _DefaultTypeDescriptors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Jira", "aqua.SyncJira.SyncJira, aquaSyncJira" },
            { "Jira Soap", "aqua.SyncJira.SyncJira, aquaSyncJira" },
        };

        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual string TypeDescriptor { get; set; }

        /// <summary>
        /// The module runs in the old mode (configurations written for an older version).
        /// </summary>
        public virtual bool LegacyMode { get; set; }

        /// <summary>
        /// The built-in module type of the name. Unknown names throw ArgumentException.
        /// </summary>
        public static SyncModuleType GetDefaultSyncModuleType(string _name)
        {
            string descriptor;
            if (_name == null || !_DefaultTypeDescriptors.TryGetValue(_name, out descriptor))
            {
                throw new ArgumentException("No built-in synchronization module type " + _name, nameof(_name));
            }
            return new SyncModuleType { Name = _name, TypeDescriptor = descriptor };
        }
    }
}
