/*
 * Keeps one ItemNameSubstitution per customer id in a shared singleton backed by a concurrent
 * dictionary, so threads can add, read and clear entries without extra locking.
 */
using System.Collections.Concurrent;
using aqua.Exceptions;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide;

internal class ServerItemNameSubstitutionCache : IServerItemNameSubstitutionCache
{
    public static ServerItemNameSubstitutionCache Instance { get; } = new ServerItemNameSubstitutionCache();
    private readonly ConcurrentDictionary<int, ItemNameSubstitution> _substitutions = new ConcurrentDictionary<int, ItemNameSubstitution>();

    public void AddSubstitution(int customerId, ItemNameSubstitution substitution)
    {
        // Overwrites any existing entry for the customer instead of failing on duplicates.
        _substitutions[customerId] = substitution;
    }

    public ItemNameSubstitution GetSubstitution(int customerId)
    {
        if (_substitutions.TryGetValue(customerId, out var substitution))
        {
            return substitution;
        }

        // Unknown customers raise DataAccessException instead of returning null, so after
        // ResetCache every lookup throws until entries are added again.
        throw new DataAccessException($"No {nameof(ItemNameSubstitution)} found for customer {customerId}");
    }

    public void ResetCache()
    {
        _substitutions.Clear();
    }
}
