using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Fields;

namespace aqua.Customization
{
    /// <summary>
    /// Changes the layouts of a project template's item templates.
    /// </summary>
    public interface IProjectTemplateLayoutHelper
    {
        /// <summary>
        /// Adds the entries to the layout of the object type's template.
        /// </summary>
        void UpdateLayout(ProjectTemplate _template, ObjectType _objectType, List<BaseObjectTemplateLayoutWebEntry> _newEntries);

        /// <summary>
        /// Sets the titles of the layout entries from the fields of the field set.
        /// </summary>
        void RegenerateTitles(ReferenceFieldSet _fieldSet, ProjectTemplate _template, ObjectType _objectType, List<BaseObjectTemplateLayoutWebEntry> _entries);
    }
}
