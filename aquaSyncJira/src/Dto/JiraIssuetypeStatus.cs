/*
 * An issue type's id, name and subtask flag, together with the list of statuses it can take. These
 * are plain get and set pairs over private fields, and Statuses stays null until assigned.
 */
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraIssuetypeStatus
    {
        private string _Id;
        private string _Name;
        private bool _Subtask;
        private List<JiraStatus> _Statuses;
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

        public bool subtask
        {
            get { return _Subtask; }
            set { _Subtask = value; }
        }

        public List<JiraStatus> Statuses
        {
            get { return _Statuses; }
            set { _Statuses = value; }
        }
    }
}
