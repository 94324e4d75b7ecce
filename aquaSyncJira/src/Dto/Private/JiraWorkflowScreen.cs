/*
 * Plain holder of a workflow screen's int id and its name.
 */
namespace aqua.SyncJira.Dto.Private
{
    public class JiraWorkflowScreen
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
