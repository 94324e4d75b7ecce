/*
 * Marker attributes for report designer properties, read back through reflection: one ties a
 * derived property to a base property name and a derivation kind, which maps to a name suffix, and
 * the other marks a property as an extension. The static lookups accept a PropertyInfo and return
 * null or false when it is null or lacks the attribute.
 */
namespace aqua.Dto.Reports{

    public class ReportDesignerDerivedProperty : System.Attribute
    {
        public enum DerivedPropertyType
        {
            NaturalSort
        }

        private string _BasePropertyName;
        private DerivedPropertyType _DerivationType;

        public ReportDesignerDerivedProperty(string _basePropertyName, DerivedPropertyType _derivationType)
        {
            _BasePropertyName = _basePropertyName;
            _DerivationType = _derivationType;
        }

        public string BasePropertyName { get { return _BasePropertyName; } }
        public DerivedPropertyType DerivationType { get { return _DerivationType; } }

        /// <summary>
        /// Inherited attributes are included, and the first match is returned.
        /// </summary>
        public static ReportDesignerDerivedProperty GetAttribute(System.Reflection.PropertyInfo _propertyInfo)
        {
            if (_propertyInfo == null) return null;

            foreach (object attribute in _propertyInfo.GetCustomAttributes(true))
                if (attribute is ReportDesignerDerivedProperty)
                    return attribute as ReportDesignerDerivedProperty;

            return null;
        }

        /// <summary>
        /// Any enum value without a case, such as an integer cast to the enum, falls through to the
        /// empty string.
        /// </summary>
        public static string GetSuffixForDerivedPropertyType(ReportDesignerDerivedProperty.DerivedPropertyType _derivedPropertyType)
        {
            switch (_derivedPropertyType)
            {
                case DerivedPropertyType.NaturalSort: return ReportItemStrings.NaturalSorting;
            }
            return "";
        }
    }



    public class ReportDesignerExtensionProperty : System.Attribute
    {

        /// <summary>
        /// An unknown name makes GetProperty return null, which the overload turns into false.
        /// </summary>
        public static bool HasProperty(string _propertyName, System.Type type)
        {
            return HasProperty(type.GetProperty(_propertyName));
        }

        public static bool HasProperty(System.Reflection.PropertyInfo pi)
        {
            if (pi == null) return false;

            foreach (object attribute in pi.GetCustomAttributes(true))
                if (attribute is ReportDesignerExtensionProperty)
                    return true;

            return false;
        }
    }


}
