using System;
using System.Reflection;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public class GroupableProperty
    {
        /// <summary>How a property of an item type can be grouped in a chart.</summary>
        public GroupableProperty(string _name, GroupableType _type)
        {
            Name = _name;
            Type = _type;
        }

        public virtual string Name { get; set; }
        public virtual GroupableType Type { get; set; }

        /// <summary>
        /// Date properties are grouped by a date bucket, user and component references by their id,
        /// everything else by its value. Null if the type has no such public property.
        /// </summary>
        public static GroupableProperty GetGroupableProperty(Type _itemType, string _property)
        {
            PropertyInfo property = _itemType?.GetProperty(_property, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
            {
                return null;
            }
            Type propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (propertyType == typeof(DateTime))
            {
                return new GroupableProperty(_property, GroupableType.DateTime);
            }
            if (typeof(User).IsAssignableFrom(propertyType))
            {
                return new GroupableProperty(_property, GroupableType.User);
            }
            if (propertyType.Name.EndsWith("Component"))
            {
                return new GroupableProperty(_property, GroupableType.Component);
            }
            return new GroupableProperty(_property, GroupableType.Simple);
        }

        /// <summary>Properties of value type, string, user or component can be grouped; lists and other objects not.</summary>
        public static bool IsGroupableProperty(Type _itemType, string _property)
        {
            if (string.IsNullOrEmpty(_property))
            {
                return false;
            }
            GroupableProperty groupable = GetGroupableProperty(_itemType, _property);
            if (groupable == null)
            {
                return false;
            }
            if (groupable.Type != GroupableType.Simple)
            {
                return true;
            }
            Type propertyType = _itemType.GetProperty(_property, BindingFlags.Public | BindingFlags.Instance).PropertyType;
            return propertyType.IsValueType || propertyType == typeof(string);
        }
    }
}
