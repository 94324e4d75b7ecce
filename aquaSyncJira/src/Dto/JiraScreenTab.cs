/*
 * Plain holder of a screen tab's int id and its name.
 */
namespace aqua.SyncJira.Dto
{
    public class JiraScreenTab
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
