using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using aqua.CrossProject;
using aqua.Dto;
using aqua.Dto.Customization;

namespace aqua.BusinessLogic.ServerSide.CrossProject
{
    /// <summary>
    /// Conversion with a configuration of the project pair: names of fields and values are
    /// compared with the configured text culture, ignoring case (so "Open" finds "OPEN"), and
    /// formatted values are converted with the configured format culture.
    /// </summary>
    public class ConfigurationBasedCrossProjectConverter : AbstractBaseObjectCrossProjectConverter
    {
        private readonly ConversionConfiguration _Configuration;

        public ConfigurationBasedCrossProjectConverter(ProjectTemplate _sourceProjectTemplate, ProjectTemplate _targetProjectTemplate, IList<User> _users, ConversionConfiguration _configuration)
            : base(_sourceProjectTemplate, _targetProjectTemplate, _users)
        {
            _Configuration = _configuration;
            SetCultures(_configuration.CultureForFormats, _configuration.CultureForTexts);
        }

        protected override CustomField FindTargetCustomField(CustomField _sourceField, BaseObjectTemplate _target)
        {
            return _target.GetCustomFieldByName(_sourceField.Name)
                ?? (_target.CustomFields ?? new List<CustomField>()).FirstOrDefault(f => SameText(f.Name, _sourceField.Name));
        }

        protected override FieldValue FindTargetValue(FieldValue _sourceValue, FieldValueSet _targetSet)
        {
            var candidates = (_targetSet.FieldValues ?? new List<FieldValue>()).Where(v => !v.Deleted).ToList();
            return candidates.FirstOrDefault(v => v.Name == _sourceValue.Name)
                ?? candidates.FirstOrDefault(v => SameText(v.Name, _sourceValue.Name));
        }

        private bool SameText(string _a, string _b)
        {
            return _a != null && _b != null && CultureForTexts.CompareInfo.Compare(_a, _b, CompareOptions.IgnoreCase) == 0;
        }
    }
}
