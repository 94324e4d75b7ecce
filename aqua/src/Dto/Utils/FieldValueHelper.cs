using System;
using aqua.Dto.Customization;

namespace aqua.Dto.Utils
{
    public static class FieldValueHelper
    {
        /// <summary>The value set (dictionary) a property of an item type uses in the project template; null if the property has none.</summary>
        public static FieldValueSet GetFieldValueSetForObjectTypeAndPropertyName(ProjectTemplate _projectTemplate, ObjectType _objectType, string _propertyName)
        {
            return _projectTemplate?.GetFieldValueSetForObjectTypeAndPropertyName(_objectType, _propertyName);
        }
    }
}
