/*
 * Gates seven handlers of the naval kingdom policy behaviour on ModInformation.IsServer: barter
 * acceptance, daily tick, hourly party tick, party destruction, settlement owner change, completed
 * raid and ship owner change. Each prefix returns that flag, and Harmony runs the original handler
 * only when a prefix returns true, so these handlers change campaign state only on the server. The
 * prefixes take no parameters, so the flag alone decides and the event's arguments are never read.
 */
using Common;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalKingdomPolicyCampaignBehaviour))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalKingdomPolicyCampaignBehaviourPatches
{
    [HarmonyPatch(nameof(NavalKingdomPolicyCampaignBehaviour.OnBarterAccepted))]
    [HarmonyPrefix]
    public static bool OnBarterAcceptedPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalKingdomPolicyCampaignBehaviour.OnDailyTick))]
    [HarmonyPrefix]
    public static bool OnDailyTickPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalKingdomPolicyCampaignBehaviour.OnHourlyTickParty))]
    [HarmonyPrefix]
    public static bool OnHourlyTickPartyPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalKingdomPolicyCampaignBehaviour.OnMobilePartyDestroyed))]
    [HarmonyPrefix]
    public static bool OnMobilePartyDestroyedPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalKingdomPolicyCampaignBehaviour.OnSettlementOwnerChanged))]
    [HarmonyPrefix]
    public static bool OnSettlementOwnerChangedPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalKingdomPolicyCampaignBehaviour.OnRaidCompleted))]
    [HarmonyPrefix]
    public static bool OnRaidCompletedPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalKingdomPolicyCampaignBehaviour.OnShipOwnerChanged))]
    [HarmonyPrefix]
    public static bool OnShipOwnerChangedPrefix()
    {
        return ModInformation.IsServer;
    }
}
