using System;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// A custom field of an item type: its title and the item property (e.g. CustomText00) that
    /// holds its value.
    /// </summary>
    [Serializable]
    public class CustomField
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// Name of the item property that holds the value.
        /// </summary>
        public virtual string CustomProperty { get; set; }

        public virtual CustomFieldType CustomFieldType { get; set; }

        /// <summary>
        /// UniqueId of the value set of a drop-down custom field; null for others.
        /// </summary>
        public virtual string FieldSetUniqueId { get; set; }

        public virtual CustomField Clone()
        {
            return new CustomField { Name = Name, CustomProperty = CustomProperty, CustomFieldType = CustomFieldType, FieldSetUniqueId = FieldSetUniqueId };
        }
    }
}
