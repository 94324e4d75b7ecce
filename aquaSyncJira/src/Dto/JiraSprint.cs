/*
 * A sprint's int id, name and origin board id. JiraGenericDictionaryEntry.FromJiraSprint converts
 * it to an entry.
 */
using RestSharp;

namespace aqua.SyncJira.Dto
{
    public class JiraSprint
    {
        public int id { get; set; }
        public string name { get; set; }
        public int originBoardId { get; set; }

    }
}
