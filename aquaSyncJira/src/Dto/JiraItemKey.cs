/*
 * Wraps a single string key. The parameterless constructor leaves key null.
 */
namespace aqua.SyncJira.Dto
{
    public class JiraItemKey
    {
        public JiraItemKey(string _key)
        {
            key = _key;
        }

        public JiraItemKey()
        { }

        public string key { get; set; }
	}
}
