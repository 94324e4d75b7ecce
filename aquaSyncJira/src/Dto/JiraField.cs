/*
 * Pairs a field's string id with its JiraFieldSchema type description.
 */
using RestSharp.Deserializers;

namespace aqua.SyncJira.Dto
{
    public class JiraField
    {
        public string id { get; set; }
        public JiraFieldSchema schema { get; set; }
	}
}
