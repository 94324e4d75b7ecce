/*
 * Edit metadata: a map from string keys to each field's JiraFieldMeta, exposed through a plain
 * property.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraEditMeta
    {
        private Dictionary<string, JiraFieldMeta> _Fields;
        public Dictionary<string, JiraFieldMeta> fields
        {
            get { return _Fields; }
            set { _Fields = value; }
        }
    }
}
