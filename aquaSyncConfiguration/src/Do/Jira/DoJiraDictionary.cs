using System.Collections.Generic;

namespace aquaSyncConfiguration.Do.Jira
{
    /// <summary>
    /// The values of one Jira dictionary field (status, priority, versions, custom options ...).
    /// </summary>
    public class DoJiraDictionary
    {
        public enum DictionaryTypeEnum
        {
            Status,
            Priority,
            Resolution,
            Components,
            Version,
            Custom,
            Sprint
        }

        public DictionaryTypeEnum DictionaryType { get; set; }

        public bool MultiChoice { get; set; }

        public string JiraFieldId { get; set; }

        public string JiraFieldName { get; set; }

        public List<DoJiraDictionaryItem> Items { get; set; } = new List<DoJiraDictionaryItem>();
    }

    /// <summary>
    /// One Jira value; id -1 stands for "no value".
    /// </summary>
    public class DoJiraDictionaryItem
    {
        public long JiraItemId { get; set; }

        public string JiraItemName { get; set; }

        public override string ToString()
        {
            return JiraItemName;
        }
    }
}
