/*
 * Per-customer cache of item name substitutions with add, lookup and full reset.
 */
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerItemNameSubstitutionCache
	{
		void AddSubstitution(int customerId, ItemNameSubstitution substitution);
		ItemNameSubstitution GetSubstitution(int customerId);
		void ResetCache();
	}
}
