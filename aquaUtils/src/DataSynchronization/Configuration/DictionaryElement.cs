/*
 * Describes one value dictionary mapped between the local and remote side. DictionaryElement is
 * both a collection and an element: it has its own LocalName, RemoteName, DictionaryType and
 * MultiChoice attributes and holds "Entry" children. Each child is a DictionaryEntryElement that
 * pairs a local value name with a remote one. Entries are keyed by their LocalName, so the string
 * indexer turns a local value into its entry, whose RemoteName gives the remote value.
 * DictionariesCollection keys whole dictionaries by this element's own LocalName.
 */
using System.Configuration;

namespace aqua.Utils.DataSynchronization.Configuration
{
    [ConfigurationCollection(typeof(DictionaryEntryElement), AddItemName = "Entry",
    CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class DictionaryElement : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }
        public DictionaryEntryElement this[int index]
        {
            get
            {
                return (DictionaryEntryElement)BaseGet(index);
            }

            set
            {
                // As in the other collections, an existing element at the index is removed before
                // the new one is added at that index.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }
        public new DictionaryEntryElement this[string name]
        {
            get
            {
                return (DictionaryEntryElement)BaseGet(name);
            }
        }

        protected override string ElementName
        {
            get { return "Entry"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DictionaryEntryElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The entry key is the entry's LocalName, so this["High"] returns the entry whose
            // LocalName is "High".
            return (element as DictionaryEntryElement).LocalName;
        }

        /// <summary>
        /// Both name attributes of a dictionary are required; a dictionary missing either one fails
        /// when the configuration is loaded.
        /// </summary>
        [ConfigurationProperty("LocalName", IsRequired = true)]
        public string LocalName
        {
            get
            {
                return (string)base["LocalName"];
            }
            set
            {
                base["LocalName"] = value;
            }
        }
        [ConfigurationProperty("RemoteName", IsRequired = true)]
        public string RemoteName
        {
            get
            {
                return (string)base["RemoteName"];
            }
            set
            {
                base["RemoteName"] = value;
            }
        }

        [ConfigurationProperty("DictionaryType", IsRequired = false)]
        public DictionaryType DictionaryType
        {
            get
            {
                return (DictionaryType)base["DictionaryType"];
            }
            set
            {
                base["DictionaryType"] = value;
            }
        }

        [ConfigurationProperty("MultiChoice", IsRequired = false)]
        public bool MultiChoice
        {
            get
            {
                // A null stored value is read as false instead of reaching the unboxing cast
                // below.
                if ((bool?)base["MultiChoice"] == null)
                {
                    return false;
                }
                return (bool)base["MultiChoice"];
            }
            set
            {
                base["MultiChoice"] = value;
            }
        }

        public void Add(DictionaryEntryElement _newElement)
        {
            BaseAdd(_newElement);
        }
    }

    /// <summary>
    /// A single value pair inside a dictionary; both names are required.
    /// </summary>
    public class DictionaryEntryElement : ConfigurationElement
    {
        [ConfigurationProperty("LocalName", IsRequired = true)]
        public string LocalName
        {
            get
            {
                return (string)this["LocalName"];
            }
            set
            {
                this["LocalName"] = value;
            }
        }
        [ConfigurationProperty("RemoteName", IsRequired = true)]
        public string RemoteName
        {
            get
            {
                return (string)this["RemoteName"];
            }
            set
            {
                this["RemoteName"] = value;
            }
        }
    }
}
