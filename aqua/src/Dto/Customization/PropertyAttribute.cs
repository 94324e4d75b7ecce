using System;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// Describes an item property for the field handling that works by reflection (search, export,
    /// import, sync): its kind, its plain-text twin and its database column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class PropertyAttribute : Attribute
    {
        public AquaElementPropertyType PropertyType { get; set; }

        /// <summary>
        /// Name of the property that holds the plain text of this rich-text property.
        /// </summary>
        public string PlainTextProperty { get; set; }

        public bool IsCustomField { get; set; }

        /// <summary>
        /// Database column of the property, when it differs from the property name.
        /// </summary>
        public string ColumnName { get; set; }

        public PropertyAttribute()
        {
        }

        public PropertyAttribute(AquaElementPropertyType _propertyType)
        {
            PropertyType = _propertyType;
        }
    }
}
