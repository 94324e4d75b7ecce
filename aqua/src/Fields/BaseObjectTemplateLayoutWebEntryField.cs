using System;
using aqua.Dto.Customization;

namespace aqua.Fields
{
    /// <summary>
    /// An entry of a template's web layout that shows a field.
    /// </summary>
    [Serializable]
    public class BaseObjectTemplateLayoutWebEntryField : BaseObjectTemplateLayoutWebEntry
    {
        /// <summary>
        /// <see cref="ReferenceField.PropertyName"/> of the shown field.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Title of the field shown in the layout.
        /// </summary>
        public string Title { get; set; }
    }
}
