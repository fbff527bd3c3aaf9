/*
 * Lets the naval fishing behaviour's daily settlement tick and hourly party tick run only where
 * ModInformation.IsServer is true. Each prefix returns that flag, and a false return makes Harmony
 * skip the original handler.
 */
using Common;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalFishingCampaignBehaviour))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalFishingCampaignBehaviourPatches
{
    [HarmonyPatch(nameof(NavalFishingCampaignBehaviour.OnDailyTickSettlement))]
    [HarmonyPrefix]
    public static bool OnDailySettlementTickPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalFishingCampaignBehaviour.OnHourlyTickParty))]
    [HarmonyPrefix]
    public static bool OnHourlyTickPartyPrefix()
    {
        return ModInformation.IsServer;
    }
}
