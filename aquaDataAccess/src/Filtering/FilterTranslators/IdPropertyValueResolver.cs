/*
 * Resolver that returns -1 for any name and keeps no project state.
 */
namespace aqua.DataAccess.Filtering.FilterTranslators
{
	public class IdPropertyValueResolver
	{
		public IdPropertyValueResolver(int _projectId)
		{
			
		}		

		public object GetValue(string _userName)
		{
			return -1;
		}
	}
}
