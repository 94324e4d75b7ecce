using aquaSyncConfiguration.Data;

namespace aquaSyncConfiguration.Do.Jira
{
    /// <summary>
    /// One row of the value mapping grid: a Jira value and the aqua value it is mapped to.
    /// </summary>
    public class DoJiraDictionaryItemMapping : DoBase
    {
        private MappingAquaDictionaryItem _AquaItem;

        public DoJiraDictionaryItem JiraItem { get; set; }

        public string JiraItemName
        {
            get { return JiraItem == null ? null : JiraItem.JiraItemName; }
        }

        public MappingAquaDictionaryItem AquaItem
        {
            get { return _AquaItem; }
            set { _AquaItem = value; OnPropertyChanged("AquaItem"); }
        }
    }
}
