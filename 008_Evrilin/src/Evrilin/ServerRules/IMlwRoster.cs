/*
 * Declares a roster keyed by troop id, with count and xp reads and one combined add.
 */
namespace Evrilin.ServerRules;

public interface IMlwRoster
{
    int Count(string troopId);
    int Xp(string troopId);
    void Add(string troopId, int count, int xpChange);
}
