/*
 * Schema descriptor for a field, used by JiraField, JiraFieldMeta and the schema maps of issues
 * and search results. All five values are strings in private backing fields with plain get and set
 * accessors and no checks, so any of them can be null.
 */
namespace aqua.SyncJira.Dto
{
    public class JiraFieldSchema
    {
        private string _Type;
        private string _Items;
        private string _System;
        private string _Custom;
        private string _CustomId;

        public string type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public string items
        {
            get { return _Items; }
            set { _Items = value; }
        }

        public string system
        {
            get { return _System; }
            set { _System = value; }
        }

        public string custom
        {
            get { return _Custom; }
            set { _Custom = value; }
        }

        public string customId
        {
            get { return _CustomId; }
            set { _CustomId = value; }
        }
    }
}
