/*
 * Wraps a single string id. The parameterless constructor leaves it null.
 */
namespace aqua.SyncJira.Dto
{
    public class JiraItemId
    {
        public JiraItemId(string _id)
        {
            id = _id;
        }

        public JiraItemId()
        { }

        public string id { get; set; }
	}
}
