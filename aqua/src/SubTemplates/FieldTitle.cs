using System;

namespace aqua.SubTemplates
{
    /// <summary>
    /// The title a template gives a field.
    /// </summary>
    [Serializable]
    public class FieldTitle
    {
        public string PropertyName { get; set; }

        public string Title { get; set; }
    }
}
