/*
 * A status name and string id, used as a transition target and as a workflow source or target
 * status.
 */
namespace aqua.SyncJira.Dto
{
    public class JiraStatus
    {
        private string _Name;
        private string _Id;

        public string name
        {
            get { return _Name;}
            set { _Name = value;}
        }
        public string id
        {
            get { return _Id; }
            set { _Id = value; }
        }
    }
}
