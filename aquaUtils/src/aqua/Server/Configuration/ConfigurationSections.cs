/*
 * Configuration sections with two lists. One list holds remoting modules, each naming an assembly
 * path and a provider class. The other holds external project connectors, each with a project
 * type, an assembly path and a connector class. Each section holds a BasicMap collection whose
 * children are read by position or by key, and the connector classes repeat the module classes'
 * pattern.
 */
using System.Configuration;

namespace aqua.Server.Configuration
{
    /// <summary>
    /// BasicMap means children appear directly as RemotingModule elements, without add, remove or
    /// clear tags.
    /// </summary>
    [ConfigurationCollection(typeof(RemotingModule), CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class RemotingModuleCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// Returns the same collection type as the attribute, so parsing looks for the ElementName
        /// tag.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        public RemotingModule this[int index]
        {
            get { return (RemotingModule)BaseGet(index); }
            // Replacing at an index removes the existing element first, then inserts the new one
            // at that same position.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        /// <summary>
        /// Passes the string to BaseGet, which compares it against the keys produced by
        /// GetElementKey.
        /// </summary>
        public RemotingModule this[string name]
        {
            get { return (RemotingModule)BaseGet(name); }
        }

        protected override string ElementName
        {
            get
            {
                return "RemotingModule";
            }
        }

        /// <summary>
        /// Called by the configuration system for each RemotingModule child it parses.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new RemotingModule();
        }

        /// <summary>
        /// The key is the element object itself rather than one of its properties.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as RemotingModule);
        }
    }

    public class RemotingModulesSection : ConfigurationSection
    {
        /// <summary>
        /// Maps the RemotingModules child element of the section onto the collection.
        /// </summary>
        [ConfigurationProperty("RemotingModules")]
        public RemotingModuleCollection RemotingModules
        {
            get { return (RemotingModuleCollection)this["RemotingModules"]; }
        }
    }

    public class RemotingModule : ConfigurationElement
    {
        /// <summary>
        /// IsRequired makes loading fail with a configuration error when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("DllPath", IsRequired=true)]
        public string DllPath
        {
            get { return (string)this["DllPath"]; }
        }

        [ConfigurationProperty("ModuleProviderClass", IsRequired = true)]
        public string ModuleProviderClass
        {
            get { return (string)this["ModuleProviderClass"]; }
        }
    }

    public class ExternalProjectConnector : ConfigurationElement
    {
        [ConfigurationProperty("ProjectType", IsRequired = true)]
        public string ProjectType
        {
            get { return (string)this["ProjectType"]; }
        }

        [ConfigurationProperty("DllPath", IsRequired = true)]
        public string DllPath
        {
            get { return (string)this["DllPath"]; }
        }

        [ConfigurationProperty("ExternalProjectConnectorClass", IsRequired = true)]
        public string ExternalProjectConnectorClass
        {
            get { return (string)this["ExternalProjectConnectorClass"]; }
        }
    }

    /// <summary>
    /// Same BasicMap layout as the module collection, with ExternalProjectConnector as the child
    /// tag.
    /// </summary>
    [ConfigurationCollection(typeof(ExternalProjectConnector), CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ExternalProjectConnectorCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        public ExternalProjectConnector this[int index]
        {
            get { return (ExternalProjectConnector)BaseGet(index); }
            // Same remove-then-insert replacement as the module collection's index setter.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        public ExternalProjectConnector this[string name]
        {
            get { return (ExternalProjectConnector)BaseGet(name); }
        }

        protected override string ElementName
        {
            get
            {
                return "ExternalProjectConnector";
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ExternalProjectConnector();
        }

        /// <summary>
        /// Same element-as-key scheme as the module collection.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as ExternalProjectConnector);
        }
    }

    public class ExternalProjectConnectorsSection : ConfigurationSection
    {
        /// <summary>
        /// Maps the ExternalProjectConnectors child element onto the connector collection.
        /// </summary>
        [ConfigurationProperty("ExternalProjectConnectors")]
        public ExternalProjectConnectorCollection ExternalProjectConnectors
        {
            get { return (ExternalProjectConnectorCollection)this["ExternalProjectConnectors"]; }
        }
    }
}
