/*
 * One field mapping between a local item field and a remote one. Every attribute is optional: a
 * mapping may name both fields, or give a FixedValue for the remote field, which GetTypeId in
 * SynchronizationModuleConfiguration returns when RemoteItemField is "type". Type and Direction
 * are nullable enums read from attributes of the same names.
 */
using System.Configuration;

namespace aqua.Utils.DataSynchronization.Configuration
{
    public class FieldMappingElement : ConfigurationElement
    {
        /// <summary>
        /// Value kinds a mapping can declare through its Type attribute.
        /// </summary>
        public enum ElementType
        {
            User,
            Status,
            NumericWithoutDecimals,
            Dictionary
        }

        /// <summary>
        /// Directions a mapping can declare through its Direction attribute.
        /// </summary>
        public enum SynchronizationDirectionType
        {
            Bidirectional,
            ToJiraOnly
        }

        [ConfigurationProperty("LocalItemField", IsRequired = false)]
        public string LocalItemField
        {
            get
            {
                return (string)this["LocalItemField"];
            }
            set
            {
                this["LocalItemField"] = value;
            }
        }


        [ConfigurationProperty("RemoteItemField", IsRequired = false)]
        public string RemoteItemField
        {
            get
            {
                return (string)this["RemoteItemField"];
            }
            set
            {
                this["RemoteItemField"] = value;
            }
        }

        /// <summary>
        /// Returned by GetTypeId when this mapping's RemoteItemField is "type".
        /// </summary>
        [ConfigurationProperty("FixedValue", IsRequired = false)]
        public string FixedValue
        {
            get
            {
                return (string)this["FixedValue"];
            }
            set
            {
                this["FixedValue"] = value;
            }
        }

        [ConfigurationProperty("Type", IsRequired = false)]
        public ElementType? Type
        {
            get
            {
                return (ElementType?)this["Type"];
            }
            set
            {
                this["Type"] = value;
            }
        }

        [ConfigurationProperty("Direction", IsRequired = false)]
        public SynchronizationDirectionType? Direction
        {
            get
            {
                return (SynchronizationDirectionType?)this["Direction"];
            }
            set
            {
                this["Direction"] = value;
            }
        }
    }
}
