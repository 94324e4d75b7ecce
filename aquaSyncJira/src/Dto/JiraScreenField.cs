/*
 * Plain holder of a screen field's string id and its name.
 */
namespace aqua.SyncJira.Dto
{
    public class JiraScreenField
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
