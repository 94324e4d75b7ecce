/*
 * Collection of FieldMappingElement items written as "FieldMapping" children, each keyed by its
 * local and remote field names joined with a hyphen.
 */
using System.Configuration;

namespace aqua.Utils.DataSynchronization.Configuration
{    [ConfigurationCollection(typeof (FieldMappingElement), AddItemName = "FieldMapping", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class FieldMappingCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        public FieldMappingElement this[int index]
        {
            get { return (FieldMappingElement)BaseGet(index); }
            set
            {
                // Whatever sits at the index is removed before inserting, so the setter replaces
                // rather than shifts.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }

                BaseAdd(index, value);
            }
        }

        public new FieldMappingElement this[string name]
        {
            get { return  (FieldMappingElement)BaseGet(name); }
        }

        public void Add(FieldMappingElement _newElement)
        {
            BaseAdd(_newElement);
        }

        protected override string ElementName
        {
            get { return "FieldMapping"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            var element = new FieldMappingElement();
            return element;
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Both fields are optional, and a missing one adds nothing to the key. LocalItemField
            // "Priority" with RemoteItemField "priority" gives "Priority-priority", while a
            // fixed-value mapping with only RemoteItemField "type" gives "-type". Two mappings
            // naming the same pair of fields get the same key.
            var key = (element as FieldMappingElement).LocalItemField + "-" + (element as FieldMappingElement).RemoteItemField;
            return key;
        }
    }
}
