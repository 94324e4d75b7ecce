/*
 * Collection of TransitionMappingElement items written as "TransitionMapping" children. Each item
 * is keyed by the pair of local statuses a transition goes between, so the string indexer finds
 * the remote transition for a local status change.
 */
using System.Configuration;

namespace aqua.Utils.DataSynchronization.Configuration
{
    [ConfigurationCollection(typeof(FieldMappingElement), AddItemName = "FieldMapping", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class TransitionMappingCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        public TransitionMappingElement this[int index]
        {
            get { return (TransitionMappingElement)BaseGet(index); }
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

        public new TransitionMappingElement this[string name]
        {
            get { return (TransitionMappingElement)BaseGet(name); }
        }

        protected override string ElementName
        {
            // The child element name used for items; CreateNewElement builds a
            // TransitionMappingElement for each one.
            get { return "TransitionMapping"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            var element = new TransitionMappingElement();
            return element;
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // From "Open" to "Closed" gives the key "Open-Closed", so this["Open-Closed"] returns
            // that mapping. A missing status adds nothing to the key, for example "-Closed".
            var key = (element as TransitionMappingElement).LocalStatusFrom + "-" + (element as TransitionMappingElement).LocalStatusTo;
            return key;
        }
        public void Add(TransitionMappingElement _newElement)
        {
            BaseAdd(_newElement);
        }
    }
}
