using System.Collections.Generic;
using aqua.Dto.Customization;

namespace aqua.Fields.Edit
{
    /// <summary>
    /// Shared by the field edits of one batch of changes: keeps the field set of each project template, so it is
    /// built once and not for every edit.
    /// </summary>
    public class AbstractFieldEditContext
    {
        private readonly Dictionary<int, ReferenceFieldSet> _FieldSets = new Dictionary<int, ReferenceFieldSet>();

        /// <summary>
        /// The field set of the project template.
        /// </summary>
        public ReferenceFieldSet GetReferenceFieldSet(ProjectTemplate _projectTemplate)
        {
            ReferenceFieldSet fieldSet;
            if (!_FieldSets.TryGetValue(_projectTemplate.Id, out fieldSet))
            {
                fieldSet = new ReferenceFieldSet(_projectTemplate);
                _FieldSets[_projectTemplate.Id] = fieldSet;
            }
            return fieldSet;
        }
    }
}
