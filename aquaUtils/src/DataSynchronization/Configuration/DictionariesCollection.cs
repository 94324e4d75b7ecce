/*
 * Configuration collection of DictionaryElement items, each stored under its LocalName. The string
 * indexer finds a dictionary by that name and the int indexer finds it by position.
 */
using System.Configuration;

namespace aqua.Utils.DataSynchronization.Configuration
{
    [ConfigurationCollection(typeof (DictionaryElement), AddItemName = "Entry",
    CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class DictionariesCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }
        public DictionaryElement this[int index]
        {
            get
            {
                return (DictionaryElement)BaseGet(index);
            }

            set
            {
                // The current element at the index is removed first, so the new one takes its slot
                // instead of being inserted beside it.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }
        public new DictionaryElement this[string name]
        {
            get
            {
                return (DictionaryElement)BaseGet(name);
            }
        }

        protected override string ElementName
        {
            // Child elements of this basic-map collection are read and written under this name.
            get { return "Dictionary"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DictionaryElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The LocalName attribute is the key, so two dictionaries with the same LocalName
            // produce the same key.
            return (element as DictionaryElement).LocalName;
        }

        public void Add(DictionaryElement _newDictionary)
        {
            BaseAdd(_newDictionary);
        }
    }
}
