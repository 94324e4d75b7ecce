using System.Collections.Generic;

namespace aquaSyncConfiguration.Data
{
    /// <summary>
    /// An aqua drop-down field with its values, as offered for the sync condition.
    /// </summary>
    public class SimpleAquaDictionaryField
    {
        public string FieldProperty { get; set; }

        public string FieldTitle { get; set; }

        public List<SimpleAquaDictionaryFieldValue> Values { get; set; } = new List<SimpleAquaDictionaryFieldValue>();

        public override string ToString()
        {
            return FieldTitle;
        }
    }

    /// <summary>
    /// One value of a <see cref="SimpleAquaDictionaryField"/>.
    /// </summary>
    public class SimpleAquaDictionaryFieldValue
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
