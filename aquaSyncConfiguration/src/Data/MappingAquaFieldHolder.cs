using aquaSyncConfiguration.Common.Jira;

namespace aquaSyncConfiguration.Data
{
    /// <summary>
    /// One aqua field offered in the mapping editors: its property (what the configuration stores),
    /// its title (what the user sees), its category and whether the sync may write it.
    /// "UNMAPPED" and "CREATENEW" are placeholder properties, not fields.
    /// </summary>
    public class MappingAquaFieldHolder
    {
        public string AquaFieldProperty { get; set; }

        public string AquaFieldTitle { get; set; }

        public JiraFieldCategory FieldCategory { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>
        /// Grid cells and combo boxes show the title.
        /// </summary>
        public override string ToString()
        {
            return AquaFieldTitle;
        }
    }
}
