/*
 * One issue with its self link, id, key, transitions, edit metadata and schema. fields maps string
 * keys to untyped objects, the form the FromJson helpers in this namespace take as input. schema
 * uses the same string key type to hold JiraFieldSchema entries. Every member is a plain get and
 * set pair over a private field, so nothing is created by default and each may be null.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraIssue
    {
        private string _Self;
        private string _Id;
        private string _Key;
        private Dictionary<string, object> _Fields;
        private List<JiraTransition> _Transitions;
        private JiraEditMeta _EditMeta;
        private Dictionary<string, JiraFieldSchema> _Schema;

        public string self
        {
            get { return _Self; }
            set { _Self = value; }
        }

        public string id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public string key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        public Dictionary<string, object> fields
        {
            set { _Fields = value; }
            get { return _Fields; }
        }

        public List<JiraTransition> transitions
        {
            get { return _Transitions; }
            set { _Transitions = value; }
        }

        public JiraEditMeta editMeta
        {
            get { return _EditMeta; }
            set { _EditMeta = value; }
        }

        public Dictionary<string, JiraFieldSchema> schema
        {
            get { return _Schema; }
            set { _Schema = value; }
        }
    }
}
