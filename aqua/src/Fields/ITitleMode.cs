using aqua.Dto;
using aqua.Dto.Customization;

namespace aqua.Fields
{
    /// <summary>
    /// Where a field's title comes from.
    /// </summary>
    public interface ITitleMode
    {
        /// <summary>
        /// The field's title for items of the object type in a project with the template (null: no title).
        /// </summary>
        string GetTitle(ReferenceField _field, ProjectTemplate _template, ObjectType _objectType);
    }
}
