using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Fields;
using Newtonsoft.Json;

namespace aqua.Customization
{
    /// <summary>
    /// Changes the web layouts (LayoutWebJSON, a JSON list of entries) of a project template's item templates.
    /// </summary>
    public class ProjectTemplateLayoutHelper : IProjectTemplateLayoutHelper
    {
        /// <summary>
        /// Appends the entries whose field is not in the layout yet.
        /// </summary>
        public void UpdateLayout(ProjectTemplate _template, ObjectType _objectType, List<BaseObjectTemplateLayoutWebEntry> _newEntries)
        {
            BaseObjectTemplate boTemplate = _template.GetBaseObjectTemplateByType(_objectType);
            List<BaseObjectTemplateLayoutWebEntry> layout = ReadLayout(boTemplate);
            HashSet<string> present = new HashSet<string>(layout.OfType<BaseObjectTemplateLayoutWebEntryField>().Select(e => e.PropertyName));
            layout.AddRange(_newEntries.Where(e => !(e is BaseObjectTemplateLayoutWebEntryField field) || present.Add(field.PropertyName)));
            boTemplate.LayoutWebJSON = JsonConvert.SerializeObject(layout);
        }

        /// <summary>
        /// Gives the field entries of the layout that are among the given entries the current titles of their fields.
        /// </summary>
        public void RegenerateTitles(ReferenceFieldSet _fieldSet, ProjectTemplate _template, ObjectType _objectType, List<BaseObjectTemplateLayoutWebEntry> _entries)
        {
            BaseObjectTemplate boTemplate = _template.GetBaseObjectTemplateByType(_objectType);
            List<BaseObjectTemplateLayoutWebEntry> layout = ReadLayout(boTemplate);
            HashSet<string> names = new HashSet<string>(_entries.OfType<BaseObjectTemplateLayoutWebEntryField>().Select(e => e.PropertyName));
            foreach (BaseObjectTemplateLayoutWebEntryField entry in layout.OfType<BaseObjectTemplateLayoutWebEntryField>().Where(e => names.Contains(e.PropertyName)))
            {
                ReferenceField field = _fieldSet.GetFieldByPropertyName(entry.PropertyName, _objectType) as ReferenceField;
                entry.Title = field != null ? field.Title : entry.Title;
            }
            boTemplate.LayoutWebJSON = JsonConvert.SerializeObject(layout);
        }

        /// <summary>
        /// The entries of the layout; a layout that is empty or no list has none.
        /// </summary>
        private static List<BaseObjectTemplateLayoutWebEntry> ReadLayout(BaseObjectTemplate _boTemplate)
        {
            string json = _boTemplate.LayoutWebJSON;
            if (string.IsNullOrWhiteSpace(json) || !json.TrimStart().StartsWith("["))
            {
                return new List<BaseObjectTemplateLayoutWebEntry>();
            }
            return JsonConvert.DeserializeObject<List<BaseObjectTemplateLayoutWebEntry>>(json);
        }
    }
}
