/*
 * Declares lookups for a troop id and for a hero's indexed troop slots, each also reporting a
 * custom flag.
 */
namespace Evrilin.ServerRules;

public interface IMlwRecruitWorld
{
    bool TryCartTroop(string troopId, out bool custom);
    int SlotCount(string heroId);
    bool TrySlotTroop(string heroId, int index, out string troopId, out bool custom);
    bool SameTroop(string troopId, string heroId, int index);
}
