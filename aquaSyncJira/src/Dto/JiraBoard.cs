/*
 * Plain holder of a board's int id, its name and its type string.
 */
namespace aqua.SyncJira.Dto
{
    public class JiraBoard
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }
}
