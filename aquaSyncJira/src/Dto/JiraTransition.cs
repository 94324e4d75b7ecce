/*
 * One transition: its id, its name, the JiraStatus it leads to, and a map of JiraFieldMeta for its
 * fields. All are plain get and set pairs over private fields, and Fields stays null until
 * assigned.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraTransition
    {
        private string _Id;
        private string _Name;
        private JiraStatus _To;
        private Dictionary<string, JiraFieldMeta> _Fields;

        public string id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public string name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public JiraStatus to
        {
            get { return _To; }
            set { _To = value; }
        }

        public Dictionary<string, JiraFieldMeta> Fields
        {
            get { return _Fields; }
            set { _Fields = value; }
        }
    }
}
