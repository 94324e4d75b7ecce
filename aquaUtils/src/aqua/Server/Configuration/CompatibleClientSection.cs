/*
 * Read-only configuration section listing the client versions the server accepts, plus a download
 * URL for clients. The collection holds "CompatibleClient" children keyed by their Version string,
 * so the string indexer finds an entry only by the exact text written in configuration. None of
 * these properties has a setter.
 */
using System;
using System.Configuration;

namespace aqua.Server.Configuration
{
    public class CompatibleClientSection : ConfigurationSection
    {
        [ConfigurationProperty("CompatibleClients")]
        public CompatibleClientVersionCollection CompatibleClients
        {
            get { return (CompatibleClientVersionCollection)this["CompatibleClients"]; }
        }

        [ConfigurationProperty("ClientDownloadUrl")]
        public string ClientDownloadUrl
        {
            get { return (string)this["ClientDownloadUrl"]; }
        }
    }
    /// <summary>
    /// Basic map: items appear directly as child elements, with no add, remove or clear directives.
    /// </summary>
    [ConfigurationCollection(typeof(CompatibleClientVersionElement), AddItemName = "CompatibleClientVersion",
    CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class CompatibleClientVersionCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }
        public CompatibleClientVersionElement this[int index]
        {
            get
            {
                return (CompatibleClientVersionElement)BaseGet(index);
            }

            set
            {
                // The element at the index is removed before the new one is added there.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }
        public new CompatibleClientVersionElement this[string name]
        {
            get
            {
                return (CompatibleClientVersionElement)BaseGet(name);
            }
        }
        protected override string ElementName
        {
            get { return "CompatibleClient"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new CompatibleClientVersionElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as CompatibleClientVersionElement).Version;
        }
    }
    public class CompatibleClientVersionElement : ConfigurationElement
    {
        /// <summary>
        /// Required on every entry; an entry without it fails when the section is loaded.
        /// </summary>
        [ConfigurationProperty("Version", IsRequired = true)]
        public string Version
        {
            get { return (string)this["Version"]; }
        }
    }


}
