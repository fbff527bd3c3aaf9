/*
 * Keeps pirate clan and party logic on the server and replaces two of the behaviour's checks. The
 * daily, hourly, map-event, destruction and load handlers run only where ModInformation.IsServer
 * is true. TryRemoveWeakPirate and IsPointVisibleToPlayer are fully replaced, and their prefixes
 * carry no server check. Both use IsSeenByAnyPlayer, which tests against every player mobile party
 * rather than a single main party.
 */
using System.Linq;
using Common;
using GameInterface.Extentions;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(PiratesCampaignBehavior))]
[HarmonyPatchCategory("NavalPatches")]
internal class PiratesCampaignBehaviorPatches
{
    [HarmonyPatch(nameof(PiratesCampaignBehavior.DailyTickClan))]
    [HarmonyPrefix]
    public static bool DailyTickClanPrefix()
    {
        return ModInformation.IsServer;
    }
    
    [HarmonyPatch(nameof(PiratesCampaignBehavior.DailyTickParty))]
    [HarmonyPrefix]
    public static bool DailyTickPartyPrefix()
    {
        return ModInformation.IsServer;
    }
    
    [HarmonyPatch(nameof(PiratesCampaignBehavior.AiHourlyTick))]
    [HarmonyPrefix]
    public static bool AiHourlyTickPrefix()
    {
        return ModInformation.IsServer;
    }
    
    [HarmonyPatch(nameof(PiratesCampaignBehavior.MapEventEnded))]
    [HarmonyPrefix]
    public static bool MapEventEndedPrefix()
    {
        return ModInformation.IsServer;
    }
    
    [HarmonyPatch(nameof(PiratesCampaignBehavior.OnMobilePartyDestroyed))]
    [HarmonyPrefix]
    public static bool OnMobilePartyDestroyedPrefix()
    {
        return ModInformation.IsServer;
    }
    
    [HarmonyPatch(nameof(PiratesCampaignBehavior.OnGameLoaded))]
    [HarmonyPrefix]
    public static bool OnGameLoadedPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(PiratesCampaignBehavior.TryRemoveWeakPirate))]
    [HarmonyPrefix]
    public static bool TryRemoveWeakPiratePrefix(MobileParty pirateParty)
    {
        // Parties that cannot sail or are in a map event are never removed.
        if (!pirateParty.HasNavalNavigationCapability || pirateParty.MapEvent != null)
        {
            return false;
        }

        var defaultTemplate = pirateParty.ActualClan.DefaultPartyTemplate;
        // Troops and ships are each compared with 70% of the clan template. For example, a lower
        // troop limit of 20 gives 14, so 13 healthy troops counts as lacking. Hull minimums of 2
        // and 1 give 2.1, so 2 ships counts as lacking. Either shortfall makes the fleet weak.
        var numLackingTroops = pirateParty.MemberRoster.TotalHealthyCount < defaultTemplate.GetLowerTroopLimit() * 0.7f;
        var numLackingShips = pirateParty.Ships.Count < defaultTemplate.ShipHulls.Sum(shipHull => shipHull.MinValue) * 0.7f;
        var fleetIsWeak = numLackingTroops || numLackingShips;

        if (!fleetIsWeak)
            return false;

        // A weak party seen by a player at twice their seeing range stays, so it never vanishes in
        // sight.
        if (IsSeenByAnyPlayer(pirateParty.Position, 2f, 0f))
            return false;

        // The party is disbanded toward the first hideout that Settlement.FindFirst returns.
        DestroyPartyAction.ApplyForDisbanding(pirateParty, Settlement.FindFirst(settlement => settlement.IsHideout));
        return false;
    }

    [HarmonyPatch(nameof(PiratesCampaignBehavior.IsPointVisibleToPlayer))]
    [HarmonyPrefix]
    public static bool IsPointVisibleToPlayerPrefix(PiratesCampaignBehavior.PatrolZone zone, ref bool __result)
    {
        // The zone counts as visible if any player party's seeing range plus the zone radius
        // reaches its centre.
        __result = IsSeenByAnyPlayer(zone.Position, 1f, zone.Radius);
        return false;
    }

    private static bool IsSeenByAnyPlayer(CampaignVec2 position, float seeingRangeMultiplier, float extraRange)
    {
        return Campaign.Current.CampaignObjectManager.GetPlayerMobileParties().Any(party =>
        {
            // Squared distances are compared, so no square root is needed. For example, a seeing
            // range of 5 with multiplier 2 and extra 0 gives 10, then 100; a party at squared
            // distance 81 sees the point.
            var viewSquared = party.SeeingRange * seeingRangeMultiplier + extraRange;
            return party.Position.DistanceSquared(position) < viewSquared * viewSquared;
        });
    }
}
