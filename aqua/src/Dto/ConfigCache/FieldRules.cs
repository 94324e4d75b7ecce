using System;

namespace aqua.Dto.ConfigCache
{
    /// <summary>
    /// The field rules (which fields are mandatory or read-only when) of an item type in a
    /// project template.
    /// </summary>
    [Serializable]
    public class FieldRules
    {
        public virtual int Id { get; set; }

        public virtual int ProjectTemplateId { get; set; }

        public virtual ObjectType ObjectType { get; set; }
    }
}
