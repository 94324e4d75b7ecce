using System.Collections.Generic;
using aquaSyncConfiguration.Data;

namespace aquaSyncConfiguration.Do.Jira
{
    /// <summary>
    /// The value mapping of one mapped dictionary field: the Jira dictionary, the aqua values and
    /// one mapping row per Jira value, with the flags the value mapping page checks.
    /// </summary>
    public class DoJiraDictionaryEdit : DoBase
    {
        private bool _ImplicitMapping;
        private bool _Automap;
        private bool _Autocreate;

        public string AquaFieldProperty { get; set; }

        public string AquaFieldTitle { get; set; }

        public string JiraFieldId { get; set; }

        public string JiraFieldName
        {
            get { return JiraDictionary == null ? null : JiraDictionary.JiraFieldName; }
        }

        public DoJiraDictionary JiraDictionary { get; set; }

        /// <summary>
        /// SOAP: values are matched by name, no explicit mapping rows.
        /// </summary>
        public bool ImplicitMapping
        {
            get { return _ImplicitMapping; }
            set { _ImplicitMapping = value; OnPropertyChanged("ImplicitMapping"); }
        }

        /// <summary>
        /// REST: map new values automatically during runtime.
        /// </summary>
        public bool Automap
        {
            get { return _Automap; }
            set { _Automap = value; OnPropertyChanged("Automap"); }
        }

        /// <summary>
        /// REST: create values that are new in Jira also in aqua.
        /// </summary>
        public bool Autocreate
        {
            get { return _Autocreate; }
            set { _Autocreate = value; OnPropertyChanged("Autocreate"); }
        }

        public List<MappingAquaDictionaryItem> AquaFieldValues { get; set; } = new List<MappingAquaDictionaryItem>();

        public List<DoJiraDictionaryItemMapping> Mappings { get; set; } = new List<DoJiraDictionaryItemMapping>();

        public bool UnmappedAquaItem { get; set; }

        public bool UnmappedJiraItem { get; set; }

        public bool DuplicateItemMapping { get; set; }
    }
}
