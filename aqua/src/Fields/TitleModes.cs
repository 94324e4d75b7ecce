using System.Linq;
using System.Text.RegularExpressions;
using aqua.Dto;
using aqua.Dto.Customization;

namespace aqua.Fields
{
    /// <summary>
    /// A title that is the same in every project: given, or made from the property name ("AssignedTo" -> "Assigned To").
    /// </summary>
    public class FixedTitleMode : ITitleMode
    {
        private readonly string _title;

        public FixedTitleMode(string _title = null)
        {
            this._title = _title;
        }

        public string GetTitle(ReferenceField _field, ProjectTemplate _template, ObjectType _objectType)
        {
            return _title ?? SplitWords(_field.PropertyName);
        }

        internal static string SplitWords(string _name)
        {
            return _name == null ? null : Regex.Replace(_name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        }
    }

    /// <summary>
    /// The title of a custom field: the name the project template gives the custom property; null (the field is
    /// not used) if the template does not define it.
    /// </summary>
    public class CustomFieldTitleMode : ITitleMode
    {
        public string GetTitle(ReferenceField _field, ProjectTemplate _template, ObjectType _objectType)
        {
            if (_template == null)
                return null;
            BaseObjectTemplate boTemplate = _template.GetBaseObjectTemplateByType(_objectType);
            CustomField customField = boTemplate?.CustomFields?.FirstOrDefault(cf => cf.CustomProperty == _field.PropertyName);
            return customField == null ? null : System.Convert.ToString(customField.Name);
        }
    }
}
