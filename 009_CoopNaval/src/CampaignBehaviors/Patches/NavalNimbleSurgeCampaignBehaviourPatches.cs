/*
 * Lets the nimble surge behaviour react to a settlement being entered and a mobile party being
 * destroyed only where ModInformation.IsServer is true. Otherwise each prefix returns false and
 * the original is skipped.
 */
using Common;
using HarmonyLib;
using NavalDLC.CampaignBehaviors;

namespace Coop.Naval.CampaignBehaviors.Patches;

[HarmonyPatch(typeof(NavalNimbleSurgeCampaignBehaviour))]
[HarmonyPatchCategory("NavalPatches")]
internal class NavalNimbleSurgeCampaignBehaviourPatches
{
    [HarmonyPatch(nameof(NavalNimbleSurgeCampaignBehaviour.OnSettlementEntered))]
    [HarmonyPrefix]
    public static bool OnSettlementEnteredPrefix()
    {
        return ModInformation.IsServer;
    }

    [HarmonyPatch(nameof(NavalNimbleSurgeCampaignBehaviour.OnMobilePartyDestroyed))]
    [HarmonyPrefix]
    public static bool OnMobilePartyDestroyedPrefix()
    {
        return ModInformation.IsServer;
    }
}
