using System.Collections.Concurrent;
using App;

namespace DedicatedServer;

/// <summary>
/// Tokens by key: a key is registered with no token, is given tokens and is removed. Safe to use
/// from several threads.
/// </summary>
internal sealed class TokenStore<T>
{
    private readonly ConcurrentDictionary<T, TokenInfo> entries;

    /// <param name="comparer">How keys match; null for their own equality.</param>
    internal TokenStore(IEqualityComparer<T> comparer)
    {
        entries = new ConcurrentDictionary<T, TokenInfo>(comparer ?? EqualityComparer<T>.Default);
    }

    internal void Register(T key)
    {
        if (key is not null)
            entries.TryAdd(key, new TokenInfo());
    }

    internal void Remove(T key)
    {
        if (key is not null)
            entries.TryRemove(key, out _);
    }

    /// <summary>A key that was not registered is registered with the token.</summary>
    internal void SetToken(T key, string token)
    {
        if (key is not null)
            entries.GetOrAdd(key, _ => new TokenInfo()).Set(token);
    }

    internal bool TryGetToken(T key, out TokenInfo token)
    {
        token = null;
        return key is not null && entries.TryGetValue(key, out token);
    }
}
